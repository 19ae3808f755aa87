/*
 * Keeps each user's client configuration and CCU gateway in two case-insensitive concurrent
 * dictionaries keyed by username, and manages the "ConnectedClients" folder that holds a per-user
 * appsettings.json. A configuration is built either from a backend download that is written to
 * disk and read back, or from a supplied configuration root; a gateway is resolved from the
 * service provider and configured with it. The setup and reconfiguration paths first remove any
 * existing configuration and gateway for the user, then add the new configuration before the
 * gateway. When AddGateway runs outside self-hosted startup, it registers RPC client instances
 * with the CCU and reports progress to the shared Router as Homematic status changes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaldaRel.Homematic.Api;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Models;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.Manager;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.NetConfig
{
    [AutoRegisterSingleton(typeof(IHConnectClientDirectory))]
    public class HConnectClientDirectory : BaseDiServiceLoggable, IHConnectClientDirectory
    {
        /// <summary>
        /// The OrdinalIgnoreCase comparer makes "Alice" and "alice" the same entry, and
        /// ClientGateways uses the same rule, so lookups, replacements and removals ignore case.
        /// </summary>
        private ConcurrentDictionary<string, HConnectClientConfiguration> ClientConfigurations { get; } = new ConcurrentDictionary<string, HConnectClientConfiguration>(StringComparer.OrdinalIgnoreCase);
        public ConcurrentDictionary<string, ICcuGateway> ClientGateways { get; } = new ConcurrentDictionary<string, ICcuGateway>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Caches the absolute path once ClientDirectory has been read, so the folder check and
        /// creation run only on the first read.
        /// </summary>
        private string _clientDirectoryFullname;
        public string ClientDirectory
        {
            get
            {
                if (_clientDirectoryFullname != null)
                {
                    return _clientDirectoryFullname;
                }

                // The relative name resolves against the process's current working directory at
                // first access, and the resulting full path is then kept even if the working
                // directory changes later.
                var dirInfo = !Directory.Exists("ConnectedClients") ? Directory.CreateDirectory("ConnectedClients") : new DirectoryInfo("ConnectedClients");
                _clientDirectoryFullname = dirInfo.FullName;

                return _clientDirectoryFullname;
            }
        }

        private IGaldaRelClientLog ClientLog { get; }
        private IRpcClientInstanceManager RpcClientInstanceManager { get; }
        private ILoggerFactory LoggerFactory { get; }
        private IDeviceDiscoveryQueue DeviceDiscoveryQueue { get; }

        /// <summary>
        /// Resolved through LazyResolver when the property is read rather than in the constructor;
        /// SingleConfigurationSetup is the only reader here.
        /// </summary>
        [ResolveLazy]
        private IGatewayNetworkConfiguration NetworkConfiguration => LazyResolver<IGatewayNetworkConfiguration>().Value;

        public IHConnectRouter Router { get; }

        public HConnectClientDirectory(IServiceProvider serviceProvider,
            ILoggerFactory loggerFactory,
            IDeviceDiscoveryQueue deviceDiscoveryQueue,
            IHConnectRouter router,
            IGaldaRelClientLog gatewayClientLog,
            IRpcClientInstanceManager rpcClientInstanceManager) : base(serviceProvider)
        {
            // RpcClientInstanceManager is the one dependency stored without a null check, but
            // AddGateway (outside self-hosted startup) and RemoveGateway call it, so those paths
            // need it to be non-null.
            DeviceDiscoveryQueue = deviceDiscoveryQueue ?? throw new ArgumentNullException(nameof(deviceDiscoveryQueue));
            Router = router ?? throw new ArgumentNullException(nameof(router));
            LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            ClientLog = gatewayClientLog ?? throw new ArgumentNullException(nameof(gatewayClientLog));
            RpcClientInstanceManager = rpcClientInstanceManager;
        }

        /// <summary>
        /// Builds the configuration over an existing configuration root with nullGateway false,
        /// then loads its settings from the named file.
        /// </summary>
        private HConnectClientConfiguration CreateConfigurationFromConfiguration(IConfigurationRoot configurationRoot, string configurationFilename, string username)
        {
            var configuration = new HConnectClientConfiguration(ClientLog,  LoggerFactory, configurationRoot, Router, DeviceDiscoveryQueue, username, nullGateway: false, debugSettings: DebugSettings.ForGateway());
            configuration.CreateConfigurationFromConfiguration(configurationFilename);

            return configuration;
        }

        /// <summary>
        /// Outside self-hosted startup, this registers RPC client instances using the gateway
        /// configuration's host and credentials and logs one line per interface. On failure it
        /// reports the state and returns false without storing the gateway. With selfhostedStartup
        /// true it skips RPC setup and always stores the gateway and returns true.
        /// </summary>
        public async Task<bool> AddGateway(string username, ICcuGateway gateway, bool selfhostedStartup = false)
        {
            if (!selfhostedStartup)
            {
                var configuration = gateway.ClientConfiguration;
                string centralUnitAddress = configuration.HomematicHostname;
                string authUser = configuration.CcuAuthUser;
                string authPassword = configuration.CcuAuthPassword;

                Logger.LogInformation("[{Username}] Initializing Rpc Event Interfaces", username);
                Router.NotifyHomematicState(username, HomematicStatusEnum.ConnectionInitializationStarted);

                var initializationResult = await RpcClientInstanceManager.AddRpcClientInstance(centralUnitAddress, authUser, authPassword, username);
                bool success = initializationResult.Success;
                bool unauthorized = initializationResult.UnAuthorized;
                Logger.LogInformation("[{Username}] Interface@{Address} initialization status{Nl1}Success: {Success}{Nl2}Unauthorized: {Unauthorized}{Nl3}{InterfaceStatus}",
                    username,
                    centralUnitAddress,
                    Environment.NewLine,
                    success,
                    Environment.NewLine,
                    unauthorized,
                    Environment.NewLine,
                    string.Join(Environment.NewLine, initializationResult.InterfaceStatus.Select(i =>
                    {
                        string un = i.Unavailable ? "(UNAVAILABLE)" : "";
                        return $"Interface: {i.Interface} ==> Initialized: {i.Initialized}/Unauthorized: {i.Unauthorized} {un}";
                    })));

                
                // Unauthorized takes precedence over success: a result with Success true and
                // UnAuthorized true still fails and reports UnAuthorized rather than
                // ConnectionInitializationFailed.
                if (!success || unauthorized)
                {
                    Router.NotifyHomematicState(username, unauthorized ? HomematicStatusEnum.UnAuthorized : HomematicStatusEnum.ConnectionInitializationFailed);
                    return false;
                }
            }

            // An existing gateway for the same user is replaced outright; its RPC client instance
            // is only removed when a caller runs RemoveGateway first, as the setup paths do.
            ClientGateways.AddOrUpdate(username, gateway, (_, __) =>
            {
                return gateway;
            });

            return true;
        }

        /// <summary>
        /// Only resolves and configures the gateway; it is not added to ClientGateways until
        /// AddGateway runs.
        /// </summary>
        public ICcuGateway CreateGateway(HConnectClientConfiguration configuration)
        {
            var gateway = ServiceProvider.GetRequiredService<ICcuGateway>();
            gateway.Configure(configuration);

            return gateway;
        }

        /// <summary>
        /// Works in ConnectedClients/&lt;username&gt;/appsettings.json. Any old file is deleted,
        /// and the backend content is fetched, has its password placeholder replaced, is written,
        /// and is then read back through CreateConfigurationFromFile. It returns null when the
        /// backend reports a failure or the file cannot be loaded, and sets VirtualAddress only on
        /// success.
        /// </summary>
        public async Task<HConnectClientConfiguration> CreateConfigurationFromBackend(string username, string homematicHostname)
        {
            var configurationFilePath = Path.Combine(ClientDirectory, username);
            if (!Directory.Exists(configurationFilePath))
            {
                Directory.CreateDirectory(configurationFilePath);
            }

            var completeFilename = Path.Combine(configurationFilePath, @"appsettings.json");
            // The old file is deleted before the backend call, so when the backend reports a
            // failure the user is left with no appsettings.json at all.
            if (File.Exists(completeFilename))
            {
                File.Delete(completeFilename);
            }

            var completeConfiguration = await Router.HConnectBackend.GetClientConfiguration(username, homematicHostname);

            if (completeConfiguration.HasFailure)
            {
                Logger.LogError("Cloudservice reports error for ClientConfiguration for user {Username} ==> {CompleteConfigurationFailureMessage}", username, (object)completeConfiguration.FailureMessage);
                return null;
            }

            // String.Replace substitutes every occurrence of the "{PASSWORD}" placeholder, not
            // just the first one.
            string configuration = completeConfiguration.ConfigurationFileContent.Replace("{PASSWORD}", "ServerManaged");

            await File.WriteAllTextAsync(completeFilename, configuration);

            // This overload is given the user's directory path, not a configuration root, and
            // reads the appsettings.json written just above.
            var result = new HConnectClientConfiguration(ClientLog, LoggerFactory, configurationFilePath, Router, DeviceDiscoveryQueue, username, true, debugSettings: DebugSettings.ForGateway());
            bool success = result.CreateConfigurationFromFile();
            if (success)
            {
                result.VirtualAddress = homematicHostname;
            }

            return success ? result : null;
        }

        /// <summary>
        /// Runs in a fixed order: it reports teardown for the old user, then removes the old
        /// configuration and gateway (failures are only logged), then prepares the new
        /// configuration, and last adds the configuration and gateway under the new username.
        /// AddGateway runs in its non-self-hosted mode here, and its false result is not checked.
        /// </summary>
        public async Task InitializeGatewayWithConfigurationAsync(ConfigurationChanges changes)
        {
            Router.NotifyHomematicState(changes.OldUsername, HomematicStatusEnum.ConnectionTeardownInProcess);

            Logger.LogInformation("Configuration changed. Set up in process");
            // The Selfhosted flag decides whether the removed configuration's watcher is detached
            // as well.
            if (!RemoveConfiguration(changes.OldUsername, changes.Selfhosted))
            {
                Logger.LogWarning("Configuration_ConfigurationChanged: The Configuration for user {EOldUsername} could not be removed. SelfHosted = {ESelfhosted}." +
                                  "This should be investigated", changes.OldUsername, changes.Selfhosted);
            }

            if (!await RemoveGateway(changes.OldUsername))
            {
                Logger.LogWarning("Configuration_ConfigurationChanged: The Gateway for user {EOldUsername} could not be removed. SelfHosted = {ESelfhosted}." +
                                  "This should be investigated", changes.OldUsername, changes.Selfhosted);
            }
            var configuration = changes.NewConfiguration;
            if (configuration.RouterManaged)
            {
                Logger.LogInformation("Router managed configuration. Reattaching configuration watcher");
                configuration.ReattachWatcher();
                configuration.ClientDirectory = this;
            }
            else
            {
                // The DockerHost value is later passed to HConnectRouter.StartBinRpcServer's
                // address validation.
                Router.DockerHost = configuration.DockerHost;
            }

            Logger.LogInformation("Adding configuration to dictionary");
            AddConfiguration(changes.NewUsername, changes.NewConfiguration);

            Logger.LogInformation("Adding gateway to dictionary");
            await AddGateway(changes.NewUsername, changes.Gateway);

            Logger.LogInformation("Configuration change tasks done");
        }

        /// <summary>
        /// Returns true whenever nothing is left to delete: for an empty username, a missing user
        /// folder, or once deletion succeeds. With configFileOnly it deletes only appsettings.json.
        /// Otherwise it empties and removes the whole user folder. Any exception yields false, and
        /// files already deleted stay deleted.
        /// </summary>
        public bool RemoveClientDirectory(string username, bool configFileOnly)
        {
            // Without this guard, Path.Combine(ClientDirectory, "") returns ClientDirectory
            // itself, and the code below would empty and delete the entire ConnectedClients
            // folder.
            if (string.IsNullOrEmpty(username))
            {
                return true;
            }

            try
            {
                var dir = Path.Combine(ClientDirectory, username);
                if (!Directory.Exists(dir))
                {
                    return true;
                }

                if (configFileOnly)
                {
                    var configFile = Path.Combine(dir, @"appsettings.json");
                    if (File.Exists(configFile))
                    {
                        File.Delete(configFile);
                    }

                    return true;
                }

                var dirInfo = new DirectoryInfo(dir);
                // Files are deleted first and subfolders recursively next, because
                // Directory.Delete(dir) without the recursive flag needs an empty folder.
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    fileInfo.Delete();
                }

                foreach (DirectoryInfo info in dirInfo.GetDirectories())
                {
                    info.Delete(true);
                }

                Directory.Delete(dir);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryGetConfiguration(string username, out HConnectClientConfiguration configuration)
        {
            return ClientConfigurations.TryGetValue(username, out configuration);
        }

        /// <summary>
        /// Returns true when no entry exists. It tries TryRemove, waits about one second after each
        /// miss and gives up after 11 attempts, because the counter runs from 0 through 10, which
        /// is roughly 11 seconds of blocking. A self-hosted entry is removed without calling
        /// RemoveWatcher.
        /// </summary>
        public bool RemoveConfiguration(string username, bool selfhosted)
        {
            if (!ClientConfigurations.ContainsKey(username))
            {
                return true;
            }

            int removeCounter = 0;
            do
            {
                if (ClientConfigurations.TryRemove(username, out var clientConfiguration))
                {
                    if (selfhosted)
                    {
                        return true;
                    }

                    clientConfiguration.RemoveWatcher();

                    return true;
                }

                // Nothing signals this event, so WaitOne always runs to its 1000 ms timeout and
                // blocks the calling thread for that long.
                var waitHandle = new ManualResetEvent(false);
                _ = waitHandle.WaitOne(1000);
                ++removeCounter;

            } while (removeCounter <= 10);

            Logger.LogError("Unable to remove ClientConfiguration for {Username}. Giving up...", username);

            return false;

        }

        /// <summary>
        /// Returns true when no entry exists. The RPC client instance is removed only when the
        /// stored gateway is non-null. The final result is TryRemove's result, which is false if
        /// another caller removed the entry after the checks above.
        /// </summary>
        public async Task<bool> RemoveGateway(string username)
        {
            if (!ClientGateways.ContainsKey(username))
            {
                return true;
            }

            if (ClientGateways.TryGetValue(username, out var ccuGateway) && ccuGateway != null)
            {
                await RpcClientInstanceManager.RemoveRpcClientInstance(username);
            }

            return ClientGateways.TryRemove(username, out ccuGateway);
        }

        /// <summary>
        /// Replaces any existing configuration without detaching its watcher; callers run
        /// RemoveConfiguration first for that.
        /// </summary>
        public void AddConfiguration(string username, HConnectClientConfiguration configuration)
        {
            ClientConfigurations.AddOrUpdate(username, configuration, (_, __) => configuration);
        }

        /// <summary>
        /// Sets up a self-hosted user. It removes the old configuration (watcher kept) and gateway,
        /// builds the configuration from the root and file, creates the gateway, records the local
        /// RPC addresses, links the configuration, gateway and directory, and then adds both.
        /// Because AddGateway runs with selfhostedStartup true, it returns true unless an exception
        /// occurs, and any exception is logged and returns false.
        /// </summary>
        public async Task<bool> SingleConfigurationSetup(IConfigurationRoot configurationRoot, string username, string configurationFilename)
        {
            try
            {
                if (!RemoveConfiguration(username, true))
                {
                    Logger.LogWarning("SingleConfigurationSetup: The Configuration for user {Username} could not be removed. " +
                                      "This should be investigated", username);
                }

                // Blocks on RemoveGateway's task instead of awaiting it.
                if (!RemoveGateway(username).Result)
                {
                    Logger.LogWarning("The Gateway for user {Username} could not be removed. " +
                                      "This should be investigated", username);
                }

                var configuration = CreateConfigurationFromConfiguration(configurationRoot, configurationFilename, username);
                var gateway = CreateGateway(configuration);

                // The file name is stored as both the configuration file name and the runtime
                // configuration file name.
                gateway.ConfigFilename = configurationFilename;
                gateway.RuntimeConfigFilename = configurationFilename;

                // The first read of NetworkConfiguration triggers its lazy resolution.
                configuration.StoreLocalRpcConfiguration(NetworkConfiguration.RpcInterfaceAddress, NetworkConfiguration.BinRpcInterfaceAddress);

                configuration.SetGateway(gateway);
                configuration.ClientDirectory = this;

                AddConfiguration(username, configuration);

                bool success = await AddGateway(username, gateway, true);

                return success;
            }
            catch (Exception e)
            {
                Logger.LogError(e,"SingleConfigurationSetup failed with an exception");
                return false;
            }
        }

        public bool TryGetGateway(string username, out ICcuGateway gateway)
        {
            return ClientGateways.TryGetValue(username, out gateway);
        }
    }
}
