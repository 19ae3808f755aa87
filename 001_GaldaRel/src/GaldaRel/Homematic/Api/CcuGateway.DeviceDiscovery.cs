/*
 * Runs device discovery against a Homematic CCU and serves the results, and also triggers CCU
 * programs and checks whether the CCU can be reached. DiscoverDevices decides between cached RPC
 * client data and a live listing, with cached data expiring three hours after the last real
 * discovery. It sets up the configuration streams and asks every RPC client for its devices in
 * parallel. It then turns the RPC devices and channels into an XML-API style DeviceList and builds
 * the shared DeviceRepository from it. The Alexa-compatible devices, programs, rooms and channels
 * returned by the other public methods come from that repository or from the Discovered*
 * properties, so they stay empty until a discovery has filled them.
 */
using System.Net.Http.Headers;
using System.Xml.Serialization;
using GaldaRel.ConnectedDevices.Configuration;
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.ConnectedDevices.Extensions;
using GaldaRel.Controllers;
using GaldaRel.Exceptions;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Rega.Interfaces;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Encryption;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.AspNetCore.WebUtilities;
using Channel = GaldaRel.Homematic.Entities.Channel;
using DeviceList = DALDANEX.Homematic.ApiClient.Models.XmlApi.DeviceList;

namespace GaldaRel.Homematic.Api;

/// <summary>
///     Collection of methods used to access homematic devices
/// </summary>
public partial class CcuGateway : ICcuGateway
{
    /// <summary>
    /// Builds the program URL by copying the existing query of ProgramUriBuilder and adding
    /// program_id, then sends a GET to ProgramUri. It returns true on any 2xx response and never
    /// returns false, because every failure ends in one of the exceptions mapped below.
    /// </summary>
    public async Task<bool> ExecuteProgram(string programId)
    {
        var programUriBuilderQuery = QueryHelpers.ParseQuery(ProgramUriBuilder.Query);
        programUriBuilderQuery.Add("program_id", programId);
        // The session id is only sent when an authorization value is configured, so an empty
        // setting sends the request without a sid parameter.
        if (!string.IsNullOrEmpty(ClientConfiguration.XmlApiAuthorization))
        {
            programUriBuilderQuery.Add("sid", ClientConfiguration.XmlApiAuthorization);
        }
        var reqUrl = QueryHelpers.AddQueryString(ProgramUri.ToString(), programUriBuilderQuery.ToSimpleDictionary());
        try
        {
            var httpClient = HttpClientFactory.CreateClient("TrustedCCU");
            // The timeout is set on each client taken from the factory. When it expires,
            // HttpClient raises a TaskCanceledException, which the second catch turns into
            // HomematicTimeoutException.
            httpClient.Timeout = TimeSpan.FromSeconds(10);
            var response = await httpClient.GetAsync(reqUrl);
            response.EnsureSuccessStatusCode();
            return true;
        }
        catch (HttpRequestException e)
        {
            throw new HomematicRequestException("Request was not successfully.", e);
        }
        catch (TaskCanceledException e)
        {
            throw new HomematicTimeoutException("Request was not successfully. A timeout occured.", e);
        }
        catch (HomematicGetValuesException)
        {
            // This exception type passes through unchanged, so callers can tell it apart from the
            // wrapped failures.
            throw;
        }
        catch (Exception e)
        {
            // Any other exception is wrapped, so callers only ever see the Homematic exception
            // types.
            throw new HomematicUnhandledException("Request was not successfully. An unhandled exception occured.", e);
        }
    }

    /// <summary>
    /// Turns every exception from PingCcu into false, so callers get a plain reachability flag and
    /// never an error.
    /// </summary>
    public async Task<bool> Ping()
    {
        try
        {
            return await PingCcu();
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Maps the RPC direction number to its name: 0 gives NONE, 1 gives SENDER and 2 gives
    /// RECEIVER. Any other value, for example 5, also gives NONE, so null is never returned despite
    /// the nullable type.
    /// </summary>
    private string? GetDirectionString(int direction)
    {
        switch (direction)
        {
            case 0:
                return "NONE";
            case 1:
                return "SENDER";
            case 2:
                return "RECEIVER";
        }

        return "NONE";
    }

    /// <summary>
    /// Lazily yields one DevicelistDevice for each device of the client, with its channels
    /// attached. The client's Devices and Channels are read while the result is enumerated, which
    /// AddRange in CreateDeviceListFromRpc does right away.
    /// </summary>
    private IEnumerable<DevicelistDevice> CreateDeviceListDevicesFromRpc(RpcClient rpcClient)
    {
        foreach (var rpcDevice in rpcClient.Devices)
        {
            var dxd = new DevicelistDevice
            {
                Address = rpcDevice.DeviceAddress,
                DeviceType = rpcDevice.DeviceType,

                Interface = rpcDevice.Interface,
                Channels = new List<DevicelistChannel>()
            };

            // Channels are matched to their device by parent address, and index 0 is skipped. A
            // device whose only channel has index 0 therefore ends up with an empty channel list.
            var rpcChannels = rpcClient.Channels
               .Where(rpcc => rpcc.Parent == rpcDevice.DeviceAddress && rpcc.Index != 0);

            foreach (var rpcChannel in rpcChannels)
            {
                // Translates the RPC channel type name into the type code string used by the
                // device list. Matching is exact and case-sensitive. Several names share a code,
                // for example DIMMER and VIRTUAL_DIMMER both give "27", and any unlisted name
                // gives "0".
                var channelType = rpcChannel.ChannelType switch
                {
                    "LUXMETER" => "17",
                    "KEY" => "32",
                    "POWERMETER" => "17",
                    "WS_TH" => "17",
                    "WS_CS" => "17",
                    "EVENT_INTERFACE" => "17",
                    "SENSOR" => "17",
                    "BLIND" => "36",
                    "SHUTTER_CONTACT" => "37",
                    "VIRTUAL_KEY" => "29",
                    "SWITCH" => "26",
                    "DIMMER" => "27",
                    "WEATHER" => "22",
                    "WEATHER_RECEIVER" => "22",
                    "WEATHER_TRANSMIT" => "22",
                    "SYSTEM" => "17",
                    "VIRTUAL_DIMMER" => "27",
                    "CONDITION_POWER" => "17",
                    "CONDITION_CURRENT" => "17",
                    "CONDITION_VOLTAGE" => "17",
                    "CONDITION_FREQUENCY" => "17",
                    "MOTION_DETECTOR" => "17",
                    "POWERMETER_IGL" => "17",
                    "SMOKE_DETECTOR" => "17",
                    "SMOKE_DETECTOR_TEAM_V2" => "17",
                    "THERMALCONTROL_TRANSMIT" => "17",
                    "SWITCH_TRANSMIT" => "26",
                    "SIGNAL_CHIME" => "17",
                    "REMOTECONTROL_RECEIVER" => "17",
                    "SWITCH_INTERFACE" => "26",
                    "WINDOW_SWITCH_RECEIVER" => "26",
                    "CLIMATECONTROL_RECEIVER" => "17",
                    "CLIMATECONTROL_RT_RECEIVER" => "17",
                    "CLIMATECONTROL_RT_TRANSCEIVER" => "17",
                    "WRAPPER" => "17",
                    _ => "0"
                };

                // Fields the RPC data does not provide are filled with fixed values. AesAvailable
                // is the lowercased bool text, so it is "true" or "false".
                dxd.Channels.Add(new DevicelistChannel
                {
                    Address = rpcChannel.ChannelAddress,
                    Index = rpcChannel.Index.ToString(),
                    Type = channelType,
                    Direction = this.GetDirectionString(rpcChannel.Direction),
                    AesAvailable = rpcChannel.AesActive.ToString().ToLower(),
                    Operate = "true",
                    ParentDevice = "0",
                    ReadyConfig = "true",
                    TransmissionMode = "DEFAULT",
                    Visible = "true",
                    GroupPartner = string.Empty,
                });
            }

            yield return dxd;
        }
    }

    /// <summary>
    /// Merges the devices of all RPC clients into one list, in the order of RpcClients, without
    /// removing duplicates across clients.
    /// </summary>
    private DeviceList CreateDeviceListFromRpc()
    {
        var deviceList = new DeviceList
        {
            Devices = []
        };

        RpcClients.ForEach(rpcClient =>
        {
            deviceList.Devices.AddRange(CreateDeviceListDevicesFromRpc(rpcClient));
        });
        return deviceList;
    }

    /// <summary>
    /// Starts ListDevices on every client before awaiting any of them, and the results come back in
    /// the order of RpcClients. If any task faults, Task.WhenAll rethrows, and DiscoverDevices then
    /// ends in its general catch.
    /// </summary>
    private async Task<List<RpcCommandResult>> ListDevicesFromRpcClients()
    {
        var tasks = new List<Task<RpcCommandResult>>();
        foreach (var rpcClient in RpcClients)
        {
            tasks.Add(rpcClient.ListDevices());
        }

        var results = await Task.WhenAll(tasks);
        var resultList = results.ToList();
        return resultList;
    }

    public IGaldaRelClientLogger CreateClientLogger(LogEntryCategoryEnum logCategory, LogEntryEventTypeEnum logEventType)
    {
        var username = ClientConfiguration.Username;
        // The logger is tagged with the configured username, so its entries belong to this
        // gateway's user.
        return ClientLog.CreateClientLogger(username, logCategory, logEventType);
    }

    public void CleanupApplianceIdNames(IEnumerable<AlexaSmartHomeDevice> smartHomeDevices)
    {
        foreach (var smartHomeDevice in smartHomeDevices)
        {
            // Normalizes the names in place on the passed objects. A null name becomes an empty
            // string.
            smartHomeDevice.FriendlyName = smartHomeDevice.FriendlyName?.CleanFriendlyName() ?? "";
            smartHomeDevice.ApplianceId = smartHomeDevice.ApplianceId?.CleanApplianceId() ?? "";
        }
    }

    /// <summary>
    /// Check, if repository contains any device command stream failures that indicate access problems
    /// </summary>
    /// <param name="failure">Output of any known device command stream failure</param>
    /// <param name="hStatus">Output of mapped homematic status</param>
    /// <returns>Wether failure exists or not</returns>
    private bool HasDeviceConfigStreamFailure(out DeviceConfigStreamFailure? failure, out HomematicStatusEnum hStatus)
    {
        // Chooses the failure in two passes. Authentication and 8181 port failures take priority
        // over all others; for example, failures [NetworkFailure, AuthRequired] select
        // AuthRequired. Only when none of those exist is the first non-success failure taken. A
        // null repository returns false with a null failure and the default status.
        failure = null;
        hStatus = default;

        if (DeviceRepository == null)
        {
            return false;
        }

        failure = DeviceRepository.DeviceStreamFailures.FirstOrDefault(f =>
            f.ConfigStreamStatus is DeviceConfigApiStateEnum.AuthRequired 
                or DeviceConfigApiStateEnum.RegaPortError8181 
                or DeviceConfigApiStateEnum.AuthenticationFailed 
                or DeviceConfigApiStateEnum.ProbablyAuthenticationFailed 
                or DeviceConfigApiStateEnum.ProbablyAuthRequired);

        if (failure != null)
        {
            hStatus = failure.ConfigStreamStatus.ToHConnectStatus();
            return true;
        }

        // This is the fallback pass: any remaining non-success failure counts, and its status is
        // mapped the same way.
        failure = DeviceRepository.DeviceStreamFailures.FirstOrDefault(f =>
            f.ConfigStreamStatus is not DeviceConfigApiStateEnum.Success);
        if (failure != null)
        {
            hStatus = failure.ConfigStreamStatus.ToHConnectStatus();
        }

        return failure != null;
    }

    /// <summary>
    /// Retrieve device configurations either from homematic (initial run or user requests new discovery) or from local repository (for repeated calls after initial run)
    /// </summary>
    /// <param name="clientLogger"></param>
    /// <param name="useFileCache"></param>
    /// <param name="initialRouterDiscoveryFromCacheOnly">Use in initial router discovery to reduce device channel calls</param>
    /// <param name="reportStatus">Report status result to hconnect</param>
    /// <returns>Enum of streams result from rpc and xmlapi</returns>
    public async Task<DeviceConfigStreams> DiscoverDevices(IGaldaRelClientLogger clientLogger, bool? useFileCache = null, bool initialRouterDiscoveryFromCacheOnly = false, bool reportStatus = false)
    {
        Logger.LogInformation("Discovering devices. UseFileCache: {UseFileCache}", useFileCache);
        clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, $"Discovering devices. UseFileCache: {useFileCache}");
        try
        {
            // An explicit useFileCache overrides the configured setting. Cached data is dropped
            // once the last real discovery is more than three hours old, unless this is the
            // cache-only initial router discovery. Example: a last discovery at 08:00 UTC plus
            // three hours is 11:00, which is earlier than a current time of 11:30, so a live
            // discovery runs. With no recorded discovery, the cache choice stays as given.
            var fromFileCache = useFileCache ?? ClientConfiguration.UseFileCache;
            if (fromFileCache)
            {
                if (LastRealDeviceDiscovery.HasValue)
                {
                    if (LastRealDeviceDiscovery.Value.AddHours(3) < DateTime.UtcNow && !initialRouterDiscoveryFromCacheOnly)
                    {
                        fromFileCache = false;
                    }
                }
            }

            Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.BackendListDevice);

            var streams = new DeviceConfigStreams(ClientConfiguration, HttpClientFactory, RegaScripts, Logger,
                clientLogger, Router, ServiceProvider.GetRequiredService<IConfiguration>());
            // When the setup returns a value, it is stored as LastRealDeviceDiscovery, which
            // drives the three-hour check above on later calls.
            var lastDeviceDiscoveryResult = await streams.SetupConfigStreams(fromFileCache, initialRouterDiscoveryFromCacheOnly, ClientConfiguration.UseXmlApiOnly);
            if (lastDeviceDiscoveryResult.HasValue)
            {
                LastRealDeviceDiscovery = lastDeviceDiscoveryResult.Value;
            }

            if (streams.StreamState != DeviceConfigStreamStateEnum.Success)
            {
                Logger.LogDebug("Streamstate from config streams reported failure: {Failure}", streams.StreamState);
                Logger.LogDebug("Stream api state reported: {ApiState}", streams.ApiState);

                // For these network, XML-API and Rega states, the streams are returned as they
                // are, without building a repository or sending any further status. All other
                // failure states fall through and build a repository from the streams alone.
                switch (streams.ApiState)
                {
                    case DeviceConfigApiStateEnum.NetworkFailure:
                    case DeviceConfigApiStateEnum.RequestTimeout:
                    case DeviceConfigApiStateEnum.XmlApiNotInstalled:
                    case DeviceConfigApiStateEnum.XmlApiResultError:
                    case DeviceConfigApiStateEnum.XmlApiVersionNotSupported:
                    case DeviceConfigApiStateEnum.XmlApiAuthorizationFailed:
                    case DeviceConfigApiStateEnum.InternalServerError:
                    case DeviceConfigApiStateEnum.RegaError:
                    case DeviceConfigApiStateEnum.RegaAuthorization:
                    case DeviceConfigApiStateEnum.RegaPortError8181:
                        return streams;
                }

                var devConfigFailureReason = $"Failed api state: {streams.ApiState}";
                // This repository is built without the RPC device list, and both interface
                // dictionaries are passed as null.
                DeviceRepository = ServiceProvider.GetRequiredService<IDeviceRepository>()
                    .ForGateway(this)
                    .WithStreams(streams, null, null, ClientConfiguration.UseXmlApiOnly)
                    .Configure(ClientConfiguration)
                    .CreateDevices();

                // When the repository reports an access-related failure, a new result carries the
                // original error messages and the selected failure state. FinalErrorStateReported
                // stays false unless the router is notified here through reportStatus.
                if (HasDeviceConfigStreamFailure(out var failure, out var hStatus))
                {
                    Logger.LogDebug("Selected failure: {Failure}{NewLine}All failures: {AllFailures}", failure?.ConfigStreamStatus,
                        Environment.NewLine,
                        string.Join(",", DeviceRepository.DeviceStreamFailures.Select(f => f.ConfigStreamStatus.ToString())));
                    var lastErrorMessage = $"Das Geräterepository konnte nicht erzeugt werden: {devConfigFailureReason}";
                    var configResultWithFailure = new DeviceConfigStreams();
                    configResultWithFailure.SetErrorMessages(streams.ErrorMessages);
                    configResultWithFailure.FinalErrorStateReported = false;
                    // The null-forgiving operator holds because HasDeviceConfigStreamFailure only
                    // returns true after assigning a failure.
                    configResultWithFailure.SetApiStateFailure(failure!.ConfigStreamStatus, lastErrorMessage);
                    configResultWithFailure.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);

                    if (reportStatus)
                    {
                        Router.NotifyHomematicState(ClientConfiguration.Username, hStatus);
                    }

                    return configResultWithFailure;
                }

                // A repository that CreateDevices left null is reported to the router as
                // AccessFailed right away, so this result is marked as already reported.
                if (DeviceRepository == null)
                {
                    Logger.LogDebug("Device repository was not initialized I");
                    Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.AccessFailed);
                    var configResultWithFailure = new DeviceConfigStreams();
                    configResultWithFailure.SetErrorMessages(streams.ErrorMessages);
                    configResultWithFailure.FinalErrorStateReported = true;
                    configResultWithFailure.SetApiStateFailure(DeviceConfigApiStateEnum.InternalServerError,
                        "Das Geräterepository konnte nicht erzeugt werden");
                    configResultWithFailure.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                    return configResultWithFailure;
                }
                else
                {
                    // Hmm, should never occur
                    Logger.LogError("!!!!!!! THIS SHOULD NEVER OCCUR");
                }

                // When the streams failed but the repository was created without failures, the
                // original streams are returned and the new repository stays in place.
                return streams;
            }

            DeviceList? deviceList = null;
            // In cache mode, the device list is built from whatever the RPC clients already hold,
            // without any RPC call.
            if (fromFileCache)
            {
                deviceList = CreateDeviceListFromRpc();
            }

            var discoveredBidCosInterfaces = new Dictionary<BidCosInterface, string>();
            var undiscoveredBidCosInterfaces = new Dictionary<BidCosInterface, string>();
            // In cache mode, each client that already has devices is recorded as discovered with
            // the marker FILECACHE, keyed by its interface type.
            RpcClients.Where(c => fromFileCache && c.Devices.Any()).ToList().ForEach(c => discoveredBidCosInterfaces[c.InterfaceType] = "FILECACHE");

            // A live RPC listing runs when the cache is off or produced no devices. An empty
            // cached list means no client held devices, so the discovered dictionary is still
            // empty at this point.
            if (!fromFileCache || deviceList == null || deviceList.Devices.Any() == false)
            {
                var results = await ListDevicesFromRpcClients();
                foreach (var result in results)
                {
                    // Null or failed results are recorded as undiscovered and skipped, so no
                    // devices are added for them. A null result is keyed as Unknown, and a failed
                    // one keeps a diagnostic string of
                    // HasFailure/Unauthorized/Result/ErrorMessage.
                    if (result == null || result.HasFailure)
                    {
                        if(result == null)
                            undiscoveredBidCosInterfaces.Add(BidCosInterface.Unknown, $"NULL RESULT");
                        else
                            undiscoveredBidCosInterfaces.Add(result.InterfaceType, $"{result.HasFailure}/{result.Unauthorized}/{result.Result}/{result.ErrorMessage}");
                        continue;
                    }

                    var interfaceType = result.InterfaceType;
                    // A result of "{}" or "UNAVAILABLE" (in any case) means the interface answered
                    // with no devices. It is recorded as undiscovered but is still handed to the
                    // client below.
                    if (!"{}".Equals(result.Result) &&
                        !"UNAVAILABLE".Equals(result.Result, StringComparison.OrdinalIgnoreCase) && !result.HasFailure)
                    {
                        discoveredBidCosInterfaces.Add(interfaceType, result.Result!);
                    }
                    else
                    {
                        undiscoveredBidCosInterfaces.Add(interfaceType, result.Result!);
                    }

                    // The result fills the Devices and Channels of the first client with the same
                    // interface type, and CreateDeviceListFromRpc reads those after the loop.
                    RpcClients.FirstOrDefault(c => c.InterfaceType.Equals(interfaceType))?.AddDevicesAndChannels(clientLogger, result);
                }

                deviceList = CreateDeviceListFromRpc();
            }

            // The repository receives the RPC device list, this gateway, the streams together with
            // the per-interface discovery results, and the configuration before CreateDevices
            // runs.
            DeviceRepository = ServiceProvider.GetRequiredService<IDeviceRepository>()
                .WithRpcDeviceList(deviceList)
                .ForGateway(this)
                .WithStreams(streams, discoveredBidCosInterfaces, undiscoveredBidCosInterfaces, ClientConfiguration.UseXmlApiOnly)
                .Configure(ClientConfiguration)
                .CreateDevices();

            // Handled like the failure branch above. The log also records the base URL and
            // endpoint of the selected failure, and the router is only notified when reportStatus
            // is set.
            if (HasDeviceConfigStreamFailure(out var streamFailure, out var harmonyStatus))
            {
                Logger.LogDebug("Discovered bidcos interfaces: {Discovered}",
                    string.Join(",", discoveredBidCosInterfaces.Keys.Select(k => k.ToString())));
                Logger.LogDebug("Selected failure: {Failure}@'{BaseUrl}'-'{Endpoint}'{NewLine}All failures: {AllFailures}",
                    streamFailure!.ConfigStreamStatus, streamFailure.ConfigStreamBaseUrl, streamFailure.ConfigStreamEndpoint,
                    Environment.NewLine,
                    string.Join(",", DeviceRepository.DeviceStreamFailures.Select(f => f.ConfigStreamStatus.ToString())));

                var configResultWithFailure = new DeviceConfigStreams();
                configResultWithFailure.SetErrorMessages(streams.ErrorMessages);
                configResultWithFailure.FinalErrorStateReported = false;
                configResultWithFailure.SetApiStateFailure(streamFailure.ConfigStreamStatus, "Das Geräterepository konnte nicht erzeugt werden");
                configResultWithFailure.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);

                if (reportStatus)
                {
                    Router.NotifyHomematicState(ClientConfiguration.Username, harmonyStatus);
                }

                return configResultWithFailure;
            }

            // Checked only after repository failures, so an access problem takes precedence over
            // an empty device list. NoDevicesFound is sent here, which is why the result is marked
            // as reported.
            if (deviceList == null || deviceList.Devices.Any() == false)
            {
                Logger.LogDebug("No devices found I");
                Logger.LogDebug("Discovered bidcos interfaces: {Discovered}",
                    string.Join(",", discoveredBidCosInterfaces.Keys.Select(k => k.ToString())));
                Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.NoDevicesFound);
                streams.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                streams.FinalErrorStateReported = true;
                return streams;
            }

            // A repository that CreateDevices left null is reported as AccessFailed, and a new
            // result marked as reported is returned.
            if (DeviceRepository == null)
            {
                Logger.LogDebug("Device repository was not initialized II");
                Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.AccessFailed);
                var lastErrorMessage = "Das Geräterepository konnte nicht erzeugt werden";
                var configResultWithFailure = new DeviceConfigStreams
                {
                    FinalErrorStateReported = true
                };
                configResultWithFailure.SetApiStateFailure(DeviceConfigApiStateEnum.InternalServerError, lastErrorMessage);
                configResultWithFailure.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
                return configResultWithFailure;
            }

            // The Alexa-compatible devices are fetched and their names and ids cleaned. They are
            // then stored in the shared Discovered* properties that other gateway methods read,
            // for example GetEntertainmentChannels.
            var alexaDevicesResult = await DeviceRepository.GetAlexaCompatibleDevices();
            CleanupApplianceIdNames(alexaDevicesResult.SmartHomeDevices);
            DiscoveredDevices = alexaDevicesResult.SmartHomeDevices;
            DiscoveredChannels = alexaDevicesResult.EntertainmentDeviceTvChannels;
            DiscoveredEntertainmentDevices = alexaDevicesResult.VirtualEntertainmentDevices;

            // Success requires at least one smart home device. Only then are the failed discovery
            // records in the configuration cleared and Success sent.
            if (DiscoveredDevices != null && DiscoveredDevices.Any())
            {
                ClientConfiguration.ClearFailedDeviceDiscoveries();
                Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.Success);
                return streams;
            }

            // The streams themselves succeeded, but with no usable devices the result is switched
            // to a failure with NoDevicesDetected.
            streams.SetStreamFailure(DeviceConfigStreamStateEnum.Failure);
            const string error = "Es wurden keine Geräte erkannt.";
            streams.SetApiStateFailure(DeviceConfigApiStateEnum.NoDevicesDetected, error);
            Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.NoDevicesFound);
            return streams;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the parallel RPC listing, is logged, reported as
            // AccessFailed and written to the client log with its stack trace. The returned result
            // only carries an InternalServerError API state with the exception message.
            Logger.LogError(ex, "DiscoverDevices failed with an exception");
            Router.NotifyHomematicState(ClientConfiguration.Username, HomematicStatusEnum.AccessFailed);
            clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery,
                $"Während der Geräteerkennung ist ein Fehler aufgetreten. [{ex.Message}/{ex.StackTrace}]");
            var configResult = new DeviceConfigStreams();
            configResult.SetApiStateFailure(DeviceConfigApiStateEnum.InternalServerError, ex.Message);
            return configResult;
        }
    }

    /// <summary>
    /// Get single programs from homematic backend
    /// </summary>
    /// <returns>List of available programs</returns>
    public IEnumerable<HomematicProgram> GetHomematicPrograms()
    {
        // Returns an empty list when no repository exists yet or it has no program list.
        return DeviceRepository?.GetProgramList()?.HomematicPrograms ?? Enumerable.Empty<HomematicProgram>().ToList();
    }

    /// <summary>
    /// Get rooms from homematic backend
    /// </summary>
    /// <returns>List of available rooms</returns>
    public IEnumerable<Room> GetHomematicRooms()
    {
        // Returns an empty sequence when no repository exists yet or it has no room list.
        var result = DeviceRepository?.GetRoomList()?.Rooms;
        return result ?? Enumerable.Empty<Room>();
    }

    public IEnumerable<Channel> GetHomematicChannels(bool operatableOnly = true, bool applyUserFilters = true, string channelAddress = "")
    {
        // Before any discovery has created a repository, this returns an empty sequence whatever
        // filters are given.
        return DeviceRepository != null
            ? DeviceRepository.GetHomematicChannels(operatableOnly, applyUserFilters, channelAddress)
            : Enumerable.Empty<Channel>();
    }

    public List<Channel> PossiblyUpdateChannelName(IReadOnlyCollection<Channel> channels)
    {
        // Channels with IseId 0 come first and are left unchanged. Each other channel, in input
        // order, takes the friendly name of the first discovered device whose ChannelIseId
        // matches. Example: input [A(0), B(5), C(0)] returns [A, C, B], and B is renamed if a
        // device with ChannelIseId 5 exists. The passed Channel objects themselves are modified.
        var discoveredDevices = GetAllValidAlexaSmartHomeDevices().ToList();
        var result = channels.Where(hc => hc.IseId == 0).ToList();
        result.AddRange(channels.Where(hc => hc.IseId != 0).Select(hc =>
        {
            var foundDevice = discoveredDevices.FirstOrDefault(d => d.ChannelIseId == hc.IseId);
            if (foundDevice != null)
            {
                hc.Name = foundDevice.FriendlyName;
            }

            return hc;
        }));
        return result;
    }

    public IEnumerable<EntertainmentDeviceTvChannel> GetEntertainmentChannels()
    {
        // Returns the list stored by the last DiscoverDevices run that reached the Alexa device
        // step, without making a copy.
        return DiscoveredChannels;
    }
}
