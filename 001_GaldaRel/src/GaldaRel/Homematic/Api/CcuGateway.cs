/*
 * Connects the gateway to a Homematic CCU and its XML API. It checks that the CCU is reachable,
 * reads system variables, sends commands to virtual entertainment devices and fetches their
 * discovery data through CGI scripts on the CCU, and filters the discovered Alexa devices by
 * scope. The constructor stores the injected services and builds a shared HTTP client. Configure
 * supplies the client configuration and the logger that the HTTP methods and the scope filters
 * read, so it must run before them. The filters read the shared DiscoveredDevices list and return
 * new lists without changing it. HTTP failures are caught and logged, then reported as false or
 * null, or only logged for commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.Homematic.Rega.Interfaces;
using GaldaRel.Models;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Smarthome.Entertainment.Enumerations;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic.Api
{
    /// <inheritdoc />
    public partial class CcuGateway : ICcuGateway
    {
        #region Public Properties

        /// <summary>
        /// A collection of devices that where discovered by the last call to <see cref="GetAlexaSmartHomeDevicesAsync(bool)"/>
        /// </summary>
        public List<AlexaSmartHomeDevice> DiscoveredDevices { get; set; } = new List<AlexaSmartHomeDevice>();

        #endregion Public Properties

        #region Internal Properties

        /// <summary>
        /// Should hold all valid Url strings for supported device types on the VEDeviceGateway
        /// </summary>
        private readonly Dictionary<VirtualEntertainmentDeviceType, string> _virtualEntertainmentDeviceDiscoveryUrls = new Dictionary<VirtualEntertainmentDeviceType, string>
        {
            { VirtualEntertainmentDeviceType.Kodi,        "/addons/xmlapi/kodidiscovery.cgi?kodi_address={0}&kodi_port={1}&kodi_auth={2}" },
        };

        #endregion Internal Properties

        #region Constructors

        /// <inheritdoc />
        public CcuGateway(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, IGaldaRelClientLog clientLog, IRegaScripts regaScripts, IHConnectRouter router, IDatapointStateManager datapointStateManager, IGatewayNetworkConfiguration gatewayNetworkConfiguration, IAlexaEventGateway alexaEventGateway)
        {
            // Every dependency is required, so a missing registration fails here at construction
            // rather than later inside a request.
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            ClientLog = clientLog ?? throw new ArgumentNullException(nameof(clientLog));
            RegaScripts = regaScripts ?? throw new ArgumentNullException(nameof(regaScripts));
            AlexaEventGateway = alexaEventGateway ?? throw new ArgumentNullException(nameof(alexaEventGateway));
            Router = router ?? throw new ArgumentNullException(nameof(router));
            DatapointStateManager = datapointStateManager ?? throw new ArgumentNullException(nameof(datapointStateManager));
            NetworkConfiguration = gatewayNetworkConfiguration ?? throw new ArgumentNullException(nameof(gatewayNetworkConfiguration));

            // The named "TrustedCCU" client gets a 10 second timeout; PingCcu builds its own
            // client with a shorter limit instead of reusing this one.
            HttpClient = HttpClientFactory.CreateClient("TrustedCCU");
            HttpClient.Timeout = TimeSpan.FromSeconds(10);
        }

        #endregion Constructors

        #region Get Systemvariables

        /// <inheritdoc />
        public IEnumerable<Systemvariable> GetHomematicSystemvariables(List<int> queryIds = null)
        {
            // A null list means no filter, so every system variable is returned, or an empty
            // sequence when the repository or its list is null.
            if (queryIds == null)
            {
                return DeviceRepository?.GetSysvarList()?.SystemVariables ??
                       Enumerable.Empty<DALDANEX.Homematic.ApiClient.Models.XmlApi.Systemvariable>();
            }
            // A non-empty list keeps only variables whose IseId, converted to int, is in the list;
            // for example [5, 7] keeps the variables with IseId 5 and 7.
            if (queryIds.Any())
            {
                var systemVariableList = DeviceRepository.GetSysvarList();
                return systemVariableList?.SystemVariables?.Where(sv => queryIds.Contains(Convert.ToInt32(sv.IseId))) ??
                       Enumerable.Empty<Systemvariable>();
            }
            // An empty, non-null list deliberately yields nothing, which is different from passing
            // null.
            return Enumerable.Empty<Systemvariable>();
        }

        #endregion Get Systemvariables

        #region Ping

        /// <summary>
        /// Returns true only when the version URL answers with a success status and its body can be
        /// opened as a stream; every other outcome is logged and returns false.
        /// </summary>
        private async Task<bool> PingCcu()
        {
            // A separate client with a 5 second timeout, the XML API base address and the CCU
            // authorization, so a dead CCU is detected quickly.
            var ccuPingClient = HttpClientFactory.CreateClient("TrustedCCU");
            ccuPingClient.Timeout = TimeSpan.FromSeconds(5);
            ccuPingClient.BaseAddress = ClientConfiguration.HomematicXmlApiUri;
            ccuPingClient.DefaultRequestHeaders.Accept.Clear();
            ClientConfiguration.AddCcuAuthorization(ccuPingClient);
            HttpResponseMessage versionResponse;

            try
            {
                // Connection errors and timeouts end up here as exceptions and are logged with the
                // base address, not thrown.
                versionResponse = await ccuPingClient.GetAsync(VersionUrl);
            }
            catch (Exception e)
            {
                Logger.LogError("[{Url}]: CCU Ping throws an unexpected error. Maybe the URL of the Homematic is wrong, the Homematic " +
                                "is offline or not reachable or there is no XML-API installed on it. {ExMessage}",
                    ccuPingClient.BaseAddress, e.Message);
                return false;
            }
            // Reading the body of a failed response is awaited outside a try block, so an error
            // while reading it still propagates.
            if (!versionResponse.IsSuccessStatusCode)
            {
                Logger.LogError("CCU Ping via XML API failed: {VersionResponseStatusCode}:{VersionResponseReasonPhrase} ==> {ReadAsStringAsync}",
                    versionResponse.StatusCode, versionResponse.ReasonPhrase, await versionResponse.Content.ReadAsStringAsync());
                return false;
            }
            try
            {
                var str = await versionResponse.Content.ReadAsStreamAsync();
            }
            catch (Exception e)
            {
                Logger.LogError("CCU Ping throws an unexpected error. Could not read response of homematic. Maybe the URL of the Homematic is wrong, the Homematic " +
                                "is offline or not reachable or there is no XML-API installed on it. {ExMessage}", e.Message);
                return false;
            }
            return true;
        }

        #endregion Ping

        #region VirtualEntertainmentDevice

        /// <inheritdoc />
        public async Task ExecuteVirtualEntertainmentDeviceCommand(VirtualEntertainmentDevice device, string deviceCommand,
            string deviceCommandParams, string[] deviceParameterArray, DeviceAction parameter)
        {
            // The formatted url is used only for logging; the request below is built from the XML
            // API base URL and named query arguments.
            Logger.LogInformation("Sending VirtualEntertainmentDevice Command");
            var url = string.Format(VirtualEntertainmentDeviceCommandUrl,
                device.VirtualEntertainmentDeviceType, deviceCommand, device.DeviceAddress, device.DevicePort, deviceCommandParams);
            Logger.LogInformation("VirtualEntertainmentDevice Url: {VirtualEntertainmentDeviceCommandUrl}", url);

            Logger.LogInformation("Creating http client");
            // An unnamed client from the factory with a 15 second timeout; no CCU authorization is
            // added to it here.
            var discoveryClient = HttpClientFactory.CreateClient();
            discoveryClient.Timeout = TimeSpan.FromSeconds(15);
            discoveryClient.DefaultRequestHeaders.Accept.Clear();
            Logger.LogInformation("Preparing parameters for url");

            // The query arguments are appended to the XML API URL plus the command path. For a
            // Kodi device and the command "play", the result carries e_device_type=Kodi and
            // e_command=play along with the address, port and parameters.
            var client = ClientConfiguration.HomematicXmlApiUrl + VirtualEntertainmentDeviceCommandUrl;
            var arguments = new Dictionary<string, string> {
                {"e_device_type", $"{device.VirtualEntertainmentDeviceType}"},
                {"e_command", deviceCommand},
                {"e_device_address", device.DeviceAddress},
                {"e_device_port", $"{device.DevicePort}"},
                {"e_device_command_params", deviceCommandParams},

            }
            ;
            // QueryHelpers URL-encodes each value, so addresses or parameters that contain
            // reserved characters do not break the query.
            client = QueryHelpers.AddQueryString(client, arguments);

            try
            {
                var response = await discoveryClient.GetAsync(client);

                // A non-success status is only logged. The report state below is still set, and
                // only an exception skips it. deviceParameterArray needs at least four elements,
                // because indexes 2 and 3 are read.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogError("VirtualEntertainmentDevice command failed: {DeviceResponseStatusCode}:{DeviceResponseReasonPhrase} ==> {ReadAsStringAsync}",
                        response.StatusCode, response.ReasonPhrase, await response.Content.ReadAsStringAsync());
                }

                //set report state
                parameter.VirtualEntertrainmentDeviceFixedReportProperties = (deviceCommandParams, deviceParameterArray[2], deviceParameterArray[3]);
            }
            catch (Exception e)
            {
                // Any failure, including an index error from deviceParameterArray, is logged with
                // the request URL and swallowed, so callers never see an exception from this
                // method.
                Logger.LogError("VirtualEntertainmentDevice command throws an unexpected error. Url: {Url}. Maybe the URL of the Homematic is wrong, the Homematic " +
                                "is offline or not reachable or there is no XML-API installed on it. {ExMessage} / {ExStackTrace}", client, e.Message, e.StackTrace);
            }
        }

        /// <inheritdoc />
        public async Task<Stream> GetVirtualEntertainmentDeviceStream(VirtualEntertainmentDevice veDevice)
        {
            Logger.LogInformation("Getting VirtualEntertainmentDevice configuration from Device {VeDeviceVirtualEntertainmentDeviceType}/{VeDeviceFriendlyName}",
                veDevice.VirtualEntertainmentDeviceType, veDevice.FriendlyName);

            HttpResponseMessage discoveryResponse;
            // The lookup result is ignored because the switch decides the supported types; only
            // Kodi has a URL template, filled with address, port and basic auth.
            _virtualEntertainmentDeviceDiscoveryUrls.TryGetValue(veDevice.VirtualEntertainmentDeviceType, out var discoveryUrl);

            switch (veDevice.VirtualEntertainmentDeviceType)
            {
                case VirtualEntertainmentDeviceType.Kodi:
                    discoveryUrl = string.Format(discoveryUrl, veDevice.DeviceAddress, veDevice.DevicePort, veDevice.BasicAuth);
                    break;

                // LGHubApi devices have no discovery through the CCU, so null is returned before
                // any request is made.
                case VirtualEntertainmentDeviceType.LGHubApi:
                    return null;

                default:
                    // Any other device type is a caller error and is thrown, unlike the HTTP
                    // failures below, which return null.
                    throw new ArgumentOutOfRangeException();
            }

            var discoveryClient = HttpClientFactory.CreateClient();
            discoveryClient.Timeout = TimeSpan.FromSeconds(15);
            // The base address makes the relative template path resolve against the CCU's XML API
            // host.
            discoveryClient.BaseAddress = ClientConfiguration.HomematicXmlApiUri;
            discoveryClient.DefaultRequestHeaders.Accept.Clear();

            try
            {
                discoveryResponse = await discoveryClient.GetAsync(discoveryUrl);
            }
            catch (Exception e)
            {
                Logger.LogError("Device discovery throws an unexpected error. Client {ClientBaseAddress}. Maybe the URL of the Homematic is wrong, the Homematic " +
                                "is offline or not reachable or there is no XML-API installed on it. {ExMessage} / {ExStackTrace}",
                    discoveryClient.BaseAddress, e.Message, e.StackTrace);
                return null;
            }
            // A non-success status is logged with the response body and mapped to null, so a null
            // result covers both unsupported types and errors.
            if (!discoveryResponse.IsSuccessStatusCode)
            {
                Logger.LogError("Get DeviceList via XML API failed: {DeviceResponseStatusCode}:{DeviceResponseReasonPhrase} ==> {ReadAsStringAsync}",
                    discoveryResponse.StatusCode, discoveryResponse.ReasonPhrase, await discoveryResponse.Content.ReadAsStringAsync());
                return null;
            }
            try
            {
                var str = await discoveryResponse.Content.ReadAsStreamAsync();
                return str;
            }
            catch (Exception e)
            {
                Logger.LogError("Device discovery throws an unexpected error. Could not read response of homematic. Maybe the URL of the Homematic is wrong, the Homematic " +
                                "is offline or not reachable or there is no XML-API installed on it. {ExMessage} / {ExStackTrace}", e.Message, e.StackTrace);
                return null;
            }
        }
        #endregion VirtualEntertainmentDevice

        #region Get DiscoveredDevices

        /// <summary>
        /// Keeps the non-null devices whose own scopes contain "*", "All" or "Alle", which act as
        /// wildcards that grant every scope.
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevicesForAllScopes()
        {
            // where all channels are added with proper scope configuration (to be added to getdevices response)
            return DiscoveredDevices.Where(dd => dd != null && (dd.Scopes.Contains("*") || dd.Scopes.Contains("All") || dd.Scopes.Contains("Alle"))).ToList();
        }

        /// <summary>
        /// Builds the visible devices for the requested scopes in two passes; the first added entry
        /// wins when the same ApplianceId appears again.
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevicesForSpecificScopes(
             bool includeChannelsWithoutScope, params string[] requestedScopes)
        {
            // Pass one covers devices marked "#". Their access is decided per channel, so a device
            // is added when at least one operatable channel grants a requested scope.
            var returnValue = new List<AlexaSmartHomeDevice>();
            // add devices with individual scope config
            var devicesWithUnknownScopes = DiscoveredDevices.Where(dd => dd.Scopes.Contains("#")).ToList();
            foreach (var deviceWithIndividualConfig in devicesWithUnknownScopes)
            {
                if (deviceWithIndividualConfig.OperatableChannels.Any(
                                    oc => oc.ScopeAccess(includeChannelsWithoutScope, true, requestedScopes)))
                {
                    AddSmartHomeDevice(returnValue, deviceWithIndividualConfig);
                }
            }

            // A requested "Homematic" scope, matched case-insensitively, takes every discovered
            // device. Otherwise a device qualifies if it shares a scope with the request, has no
            // scopes while unscoped channels are included, or carries "All" or "Alle".
            var devicesWithKnownScopes = (requestedScopes.Contains("Homematic", StringComparison.OrdinalIgnoreCase)) ? DiscoveredDevices :
            // next part of query where the device itself or the input parameter holds a scope assignment
            DiscoveredDevices.Where(dd =>
                                    requestedScopes.ToList().Intersect(dd.Scopes).Any() ||
                                    (!dd.Scopes.Any() && includeChannelsWithoutScope) ||
                                    dd.Scopes.Contains("All") || dd.Scopes.Contains("Alle")).ToList();

            // Devices already added by the "#" pass are skipped here. For example, a "#" device
            // whose scopes also include "Kitchen" is not added twice for the request "Kitchen".
            AddSmartHomeDevices(returnValue, devicesWithKnownScopes);

            return returnValue;
        }

        /// <summary>
        /// Appends the devices whose ApplianceId is not yet in existingList; this check uses the
        /// default string comparison, which is case-sensitive.
        /// </summary>
        private void AddSmartHomeDevices(List<AlexaSmartHomeDevice> existingList, IEnumerable<AlexaSmartHomeDevice> devicesToAdd)
        {
            var existingIdentifiers = existingList.Select(ed => ed.ApplianceId).Distinct();
            existingList.AddRange(devicesToAdd.Where(dta => !existingIdentifiers.Contains(dta.ApplianceId)));
        }

        private void AddSmartHomeDevice(List<AlexaSmartHomeDevice> existingList, AlexaSmartHomeDevice deviceToAdd)
        {
            // Unlike AddSmartHomeDevices, this duplicate check ignores case in ApplianceId.
            if (!existingList.Any(ed => ed.ApplianceId.Equals(deviceToAdd.ApplianceId, StringComparison.OrdinalIgnoreCase)))
            {
                existingList.Add(deviceToAdd);
            }
        }

        /// <summary>
        /// Used when the main user has no scope: it admits devices and channels that have no scope
        /// assignment or carry "All" or "Alle".
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevicesForMainUserWithoutScope()
        {
            var returnValue = new List<AlexaSmartHomeDevice>();

            // add all devices without scope
            var devicesWithUnknownScopes = DiscoveredDevices.Where(dd => dd.Scopes.Contains("#")).ToList();
            // A "#" device qualifies through a single channel that has no scopes or an
            // "All"/"Alle" scope, even when its other channels are restricted.
            foreach (var deviceWithIndividualConfig in devicesWithUnknownScopes)
            {
                if (deviceWithIndividualConfig.OperatableChannels
                            .Any(oc => (!oc.HasScopesAssigned()) || oc.Scopes.Contains("All") || oc.Scopes.Contains("Alle")))
                {
                    AddSmartHomeDevice(returnValue, deviceWithIndividualConfig);
                }
            }

            // Devices with an empty scope list or an "All"/"Alle" scope are appended, and
            // ApplianceIds already added by the loop above are skipped.
            var devices = DiscoveredDevices.Where(dd => (!dd.Scopes.Any()) || dd.Scopes.Contains("All") || dd.Scopes.Contains("Alle"));
            AddSmartHomeDevices(returnValue, devices);

            return returnValue;
        }

        private IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevicesForMainUserWithScope(string mainUserScope)
        {
            // Treats the main user's scope as a single requested scope; the configured
            // IncludeChannelsWithoutScope flag decides whether unscoped devices and channels
            // count.
            return GetValidAlexaSmartHomeDevicesForSpecificScopes(ClientConfiguration.IncludeChannelsWithoutScope, new[] { mainUserScope });
        }

        private IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevicesForMainUser(string mainUserScope)
        {
            // A null or empty scope selects the unscoped rules, so "" and null behave the same.
            return (!string.IsNullOrEmpty(mainUserScope)) ?
                            GetValidAlexaSmartHomeDevicesForMainUserWithScope(mainUserScope) : GetValidAlexaSmartHomeDevicesForMainUserWithoutScope();
        }

        #endregion Get DiscoveredDevices

        #region Implementation of ICcuGateway

        /// <inheritdoc />
        public void Configure(HConnectClientConfiguration configuration)
        {
            // Must run before the ping, device and scope methods, since they read
            // ClientConfiguration and Logger, which stay unset until now.
            ClientConfiguration = configuration;
            // The logger category is the configured username, or an empty category when there is
            // none.
            Logger = LoggerFactory.CreateLogger(ClientConfiguration.Username ?? "");
        }

        #endregion Implementation of ICcuGateway
    }
}
