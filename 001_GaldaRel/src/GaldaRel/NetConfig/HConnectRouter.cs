/*
 * Stages the setup, startup and shutdown of a gateway router that links local events and a BinRPC
 * listener to a cloud backend. Setup runs in order: router configuration (SetupRouter or
 * SetupSelfHostedRouter), then backend setup (SetupWebserviceAsRouter or
 * SetupWebserviceAsSelfHostedRouter), then Start, which launches the BinRPC server; each step
 * checks the flags set by the steps before it. The event reporting methods pass straight through
 * to the backend without checking those flags. Status messages go through OnRouterLogging into the
 * injected logger, and any failure while logging is swallowed. Mode is fixed in the constructor
 * from the "GatewayMode" configuration key.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GaldaRel.Controllers;
using GaldaRel.Homematic.Api;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Models.Configuration;
using GaldaRel.Network;
using GaldaRel.NetConfig.Events;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.RequestHandler;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.NetConfig
{
    [AutoRegisterSingleton(typeof(IHConnectRouter))]
    public class HConnectRouter : BaseDiServiceLoggable, IHConnectRouter
    {
        /// <summary>
        /// Set only from the result of StartBinRpcServer in Start and cleared in Stop; GetGateway
        /// refuses to answer while it is false.
        /// </summary>
        private bool IsRunning { get; set; }
        private Timer UpdateTimer { get; set; }
        private Timer QueuedUpdateTimer { get; set; }
        /// <summary>
        /// Created and started in StartBinRpcServer; Stop stops it and sets it back to null.
        /// </summary>
        private BinRpcServer BinRpcServer { get; set; }
        /// <summary>
        /// Fed to HConnectIpAddress.ValidateAndCreateIpV4 when the server starts, so it must be set
        /// by a webservice setup call before Start; the self-hosted setup stores the caller's value
        /// and the router setup clears it to empty.
        /// </summary>
        public string DockerHost { get; set; }
        /// <summary>
        /// Starts as the instance registered in the service provider and is replaced by SetupRouter
        /// only after all its checks pass.
        /// </summary>
        public RouterConfiguration RouterConfiguration { get; private set; }

        /// <summary>
        /// First gate: checked by both webservice setup methods, by Start and by GetGateway.
        /// </summary>
        private bool RouterSetupDone { get; set; }
        /// <summary>
        /// Second gate: set only when HConnectBackend.Setup returns true; checked by Start and
        /// GetGateway.
        /// </summary>
        private bool WebserviceSetupDone { get; set; }

        private IHomematicStateQueue HomematicStateQueue { get; }

        /// <summary>
        /// Obtained through LazyResolver on access instead of in the constructor.
        /// </summary>
        [ResolveLazy]
        private IGatewayNetworkConfiguration NetworkConfiguration => LazyResolver<IGatewayNetworkConfiguration>().Value;

        /// <summary>
        /// Fixed at construction; SetupRouter decides which checks to run from it.
        /// </summary>
        public RouterMode Mode { get; }

        [ResolveLazy]
        public IHConnectBackend HConnectBackend => LazyResolver<IHConnectBackend>().Value;

        public async Task<HttpResponseMessage> GetVirtualHueDevices(string username)
        {
            var response = await HConnectBackend.GetVirtualHueDevices(username);
            return response;
        }

        /// <summary>
        /// Awaits the backend call and returns its response unchanged; like the other report
        /// methods it does not check the setup flags, so readiness is left to the backend.
        /// </summary>
        public async Task<RouterCommandResponse> ReportHomematicEventToHConnect(string username, HomematicEvent homematicEvent)
        {
            var response = await HConnectBackend.SendHomematicEvent(username, homematicEvent);

            return response;
        }

        public async Task<RouterCommandResponse> ReportSmsEventToHConnect(string username, ConfigurationSmsEventsOption smsEvent, HomematicEvent homematicEvent)
        {
            var response = await HConnectBackend.SendSmsEvent(username, smsEvent, homematicEvent);

            return response;
        }

        public async Task<RouterCommandResponse> ReportEventToHConnect(string username, HomematicEvent homematicEvent)
        {
            var response = await HConnectBackend.SendWatchableChannelEvent(username, homematicEvent);

            return response;
        }

        /// <summary>
        /// The three gates are checked in setup order, and the exception names the first one that
        /// fails; once all pass, a missing user is not an error.
        /// </summary>
        public ICcuGateway GetGateway(string username)
        {
            if (!RouterSetupDone)
            {
                throw new InvalidOperationException("Router not ready: RouterSetup not done");
            }

            if (!WebserviceSetupDone)
            {
                throw new InvalidOperationException("Router not ready: Backend not initialized");
            }

            if (!IsRunning)
            {
                throw new InvalidOperationException("Router not ready: Router is not running");
            }

            // An unknown username gives null rather than an exception, so callers must check the
            // result.
            if (RouterConfiguration.ClientDirectory.TryGetGateway(username, out var gateway))
            {
                return gateway;
            }

            return null;
        }

        /// <summary>
        /// Only sets the flag: no validation runs, and RouterConfiguration stays the instance taken
        /// in the constructor.
        /// </summary>
        public void SetupSelfHostedRouter()
        {
            RouterSetupDone = true;
        }

        /// <summary>
        /// Returns false and logs the reason instead of throwing. In RealRouter mode Id and
        /// RouterAccount must be non-empty because SetupWebserviceAsRouter later passes both to the
        /// backend; Undefined and SelfHosted skip those checks, and any other mode is rejected.
        /// </summary>
        public bool SetupRouter(RouterConfiguration configuration)
        {
            switch (Mode)
            {
                case RouterMode.RealRouter:
                    if (string.IsNullOrEmpty(configuration.Id))
                    {
                        Logger.LogError("Unable to setup router. RouterId not set");
                        return false;
                    }

                    if (string.IsNullOrEmpty(configuration.RouterAccount))
                    {
                        Logger.LogError("Unable to setup router. RouterAccount not set");
                        return false;
                    }

                    break;

                case RouterMode.Undefined:
                case RouterMode.SelfHosted:
                    break;

                default:
                    Logger.LogError("Unable to setup router. Invalid router mode: '{Mode}'", Mode);
                    return false;

            }

            // These two checks apply in every accepted mode; GetGateway later reads
            // ClientDirectory without a null check.
            if (configuration.AlexaEventGateway == null)
            {
                Logger.LogError("Unable to setup router. Alexa event gateway not available");
                return false;
            }

            if (configuration.ClientDirectory == null)
            {
                Logger.LogError("Unable to setup router. ClientDirectory not available");
                return false;
            }

            // The configuration is stored only after every check has passed, so a failed call
            // leaves the earlier configuration and flag unchanged.
            RouterConfiguration = configuration;
            HConnectBackend.ResetInitialClientListState = true;
            RouterSetupDone = true;

            return true;
        }

        /// <summary>
        /// Requires router setup and a non-empty account, secret and URL; the remaining arguments
        /// may be empty. Any exception is logged and reported as false.
        /// </summary>
        public bool SetupWebserviceAsSelfHostedRouter(string userAccount, string accountSecret, string cloudServiceUrl, string masterUserScope, string configurationMode, string homematicAddress, string version,
            string dockerHost)
        {

            try
            {
                if (!RouterSetupDone)
                {
                    Logger.LogError("Unable to setup WebService as selfhosted router. RouterSetup has not been done");
                    return false;
                }

                if (string.IsNullOrEmpty(userAccount))
                {
                    Logger.LogError("Unable to setup WebService as selfhosted router. UserAccount not set");
                    return false;
                }

                if (string.IsNullOrEmpty(accountSecret))
                {
                    Logger.LogError("Unable to setup WebService as selfhosted router. Account secret not set");
                    return false;
                }

                if (string.IsNullOrEmpty(cloudServiceUrl))
                {
                    Logger.LogError("Unable to setup WebService as selfhosted router. CloudServiceUrl not set");
                    return false;
                }

                // Stored before the backend call, so it stays set even if backend setup fails.
                this.DockerHost = dockerHost;

                // In this mode the router id and virtual IP are passed as empty strings, and the
                // configuration mode comes from the caller.
                if (!HConnectBackend.Setup(userAccount, accountSecret, cloudServiceUrl, masterUserScope, configurationMode, string.Empty, homematicAddress, version, string.Empty))
                {
                    return false;
                }

                WebserviceSetupDone = true;

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to setup WebService as selfhosted router. An exception occurred");
                return false;
            }
        }

        /// <summary>
        /// Uses RouterAccount and Id from the stored configuration and fixes the configuration mode
        /// to "Router". Unlike the self-hosted variant there is no try/catch, so exceptions from
        /// the backend reach the caller.
        /// </summary>
        public bool SetupWebserviceAsRouter(string adminPassword, string cloudServiceUrl, string version, string virtualIpAddress)
        {
            if (!RouterSetupDone)
            {
                Logger.LogError("Unable to setup webservice as router. RouterSetup has not been done");
                return false;
            }

            if (string.IsNullOrEmpty(adminPassword))
            {
                Logger.LogError("Unable to setup webservice as router. AdminPassword not set");
                return false;
            }

            if (string.IsNullOrEmpty(cloudServiceUrl))
            {
                Logger.LogError("Unable to setup webservice as router. CloudServiceUrl not set");
                return false;
            }

            // An empty host is what StartBinRpcServer will pass to address validation in this
            // mode.
            DockerHost = string.Empty;
            if (!HConnectBackend.Setup(RouterConfiguration.RouterAccount, adminPassword, cloudServiceUrl, string.Empty, "Router", RouterConfiguration.Id, string.Empty, version, virtualIpAddress))
            {
                return false;
            }

            WebserviceSetupDone = true;

            return true;
        }

        private bool StartBinRpcServer()
        {
            string ipAddress = NetworkConfiguration.BinRpcInterfaceAddress;

            OnRouterLogging("Starting BinRpcServer on " + ipAddress);

            // Combines the interface address with DockerHost into a listen address and port; when
            // invalid, the ValidationResult text is logged and no server is created.
            var bothAddresses = HConnectIpAddress.ValidateAndCreateIpV4(ipAddress, DockerHost);

            if (!bothAddresses.IsValid)
            {
                OnRouterLogging("Unable to start BinRpcServer: " + bothAddresses.ValidationResult);
                return false;
            }

            OnRouterLogging($"BinRpcServer listener configured to listen on {bothAddresses.ListenIpAddress}:{bothAddresses.Port}");

            try
            {
                // The request handler is resolved from the container each time the server starts;
                // failures while building or starting the server are logged and reported as false.
                var binRpcRequestHandler = ServiceProvider.GetRequiredService<HConnectBinRpcRequestHandler>();
                BinRpcServer = new BinRpcServer(binRpcRequestHandler,bothAddresses);
                BinRpcServer.Start();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to start BinRpcServer");
                return false;
            }

            OnRouterLogging("BinRpcServer successfully started");

            return true;
        }
        /// <summary>
        /// Both setup flags are required. IsRunning copies the BinRPC start result, so a failed
        /// start leaves GetGateway throwing until Start succeeds.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (!RouterSetupDone)
                {
                    Logger.LogError("Unable to start router. RouterSetup hs not been done");
                    return false;
                }

                if (!WebserviceSetupDone)
                {
                    Logger.LogError("Unable to start router. WebServiceSetup has not been done");
                    return false;
                }

                OnRouterLogging("HConnectRouter is starting");
                IsRunning = StartBinRpcServer();

                if (!IsRunning)
                {
                    return false;
                }

                OnRouterLogging("HConnectRouter is running");
                return true;
            }
            catch (Exception e)
            {

                Logger.LogError(e, "Unable to start router");
                OnRouterLogging("Unable to start router: " + e.Message);

                return false;
            }
        }

        /// <summary>
        /// The null-conditional calls let Stop run even if Start never ran or failed. The setup
        /// flags stay set, so a later Start only needs to start the BinRPC server again.
        /// </summary>
        public void Stop()
        {

            OnRouterLogging("HConnectRouter is stopping");

            UpdateTimer?.Dispose();
            QueuedUpdateTimer?.Dispose();
            UpdateTimer = QueuedUpdateTimer = null;
            BinRpcServer?.Stop();
            BinRpcServer = null;

            IsRunning = false;

            HConnectBackend.Shutdown();

            OnRouterLogging("HConnectRouter is down");
        }

        /// <summary>
        /// Only enqueues the state and returns; nothing here waits for it to be handled.
        /// </summary>
        public void NotifyHomematicState(string username, HomematicStatusEnum homematicState)
        {
            HomematicStateQueue.Enqueue(username, homematicState);
        }

        /// <summary>
        /// Wraps the text as a single Information-level entry. Exceptions are swallowed so that a
        /// logging failure cannot abort Start or Stop while they are running.
        /// </summary>
        protected virtual void OnRouterLogging(string logEntry)
        {
            var routerEvent = new RouterLogEventArgs() { LogEntries = new List<string> { logEntry }, LogLevel = Microsoft.Extensions.Logging.LogLevel.Information };
            try
            {
                RouterOnRouterLogging(routerEvent);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Sends each entry to the logger method for its level; levels with no case, such as None,
        /// are logged as Information. The fixed "{Message}" template keeps braces in the text from
        /// being read as placeholders.
        /// </summary>
        private void RouterOnRouterLogging(RouterLogEventArgs routerLogEventArgs)
        {
            switch (routerLogEventArgs.LogLevel)
            {

                case Microsoft.Extensions.Logging.LogLevel.Error:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogError("{Message}", m));
                    break;

                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogDebug("{Message}", m));
                    break;

                case Microsoft.Extensions.Logging.LogLevel.Critical:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogCritical("{Message}", m));
                    break;

                case Microsoft.Extensions.Logging.LogLevel.Information:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogInformation("{Message}", m));
                    break;

                case Microsoft.Extensions.Logging.LogLevel.Trace:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogTrace("{Message}", m));
                    break;

                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogWarning("{Message}", m));
                    break;

                default:
                    routerLogEventArgs.LogEntries.ForEach(m => Logger.LogInformation("{Message}", m));
                    break;
            }
        }

        /// <summary>
        /// Mode is RealRouter only when GatewayMode equals "Router" ignoring case: "router" gives
        /// RealRouter, while a missing key gives null, the comparison with true fails, and the
        /// result is SelfHosted.
        /// </summary>
        public HConnectRouter(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            RouterConfiguration = ServiceProvider.GetRequiredService<RouterConfiguration>();
            var configuration = ServiceProvider.GetRequiredService<IConfiguration>();
            bool router = configuration["GatewayMode"]?.Equals("Router", StringComparison.OrdinalIgnoreCase) == true;
            Mode = router ? RouterMode.RealRouter : RouterMode.SelfHosted;
            HomematicStateQueue = ServiceProvider.GetRequiredService<IHomematicStateQueue>();
        }
    }
}
