/*
 * Declares the contract for a gateway to a Homematic CCU. It covers account and configuration
 * settings, event-watch and liveness timestamps, device discovery, Alexa device lookups by scope
 * and room, exposing and deleting devices, reading datapoint, master and system variable values,
 * and running programs or entertainment commands. The interface fixes only signatures and default
 * arguments. Call order and shared state are left to the implementation. DiscoverDevices returns
 * DeviceConfigStreams, the type IDeviceRepository.WithStreams takes, and DeviceRepository exposes
 * a repository of that interface.
 */
using System.IO;
using System.Net.Http;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Manager.Interfaces;
using GaldaRel.Models;
using GaldaRel.Models.AlexaSmartHome;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.NetConfig;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Models.Gateway;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic.Api;

public interface ICcuGateway
{
    #region properties
    string ConfigFilename { get; set; }
    string RuntimeConfigFilename { get; set; }
    string AccountSecret { get; set; }

    HttpClient HttpClient { get; }
    ProgramList ProgramList { get; }

    /// <summary>
    /// This is a nullable DateTime, unlike LastSeen and LastPing, so callers must handle null
    /// before comparing times.
    /// </summary>
    DateTime? LastDequeuedAt { get; set; }
    string WatchChannelForEvents { get; set; }
    DateTime? WatchChannelForEventsUntil { get; set; }
    /// <summary>
    /// WatchChannelForEvents and its end time both have setters, but this member has only a getter,
    /// so the channel actually being watched cannot be set through the interface.
    /// </summary>
    string CurrentlyWatchingEventsForChannel { get; }
    DateTime LastSeen { get; set; }
    DateTime LastPing { get; set; }
    ILogger Logger { get; }

    IDeviceRepository DeviceRepository { get; }
    /// <summary>
    /// Both discovered-device lists have setters, so callers can replace a whole list instead of
    /// only adding to it.
    /// </summary>
    List<AlexaSmartHomeDevice> DiscoveredDevices { get; set; }
    List<VirtualEntertainmentDevice> DiscoveredEntertainmentDevices { get; set; }
    HConnectClientConfiguration ClientConfiguration { get; }
    IDatapointStateManager DeviceStateList { get; }

    #endregion

    #region methods
    void Configure(HConnectClientConfiguration configuration);

    IGaldaRelClientLogger CreateClientLogger(LogEntryCategoryEnum logCategory, LogEntryEventTypeEnum logEventType);

    void CleanupApplianceIdNames(IEnumerable<AlexaSmartHomeDevice> smartHomeDevices);

    Task<HomematicSystemStateRepository> GetHomematicSystemState();

    Task<bool> Ping();

    /// <summary>
    /// Returns devices keyed by an int. The phonetic variant below also takes a roomPrefix but
    /// returns the same shape.
    /// </summary>
    Dictionary<int, AlexaSmartHomeDevice> GetAlexaHeaterDevices(string scope, string requestedRoom, bool getResultsForStateChannels);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaHeaterDevicesWithPhonetic(string scope, string requestedRoom, string roomPrefix, bool getResultsForStateChannels);

    /// <summary>
    /// useFileCache is a nullable bool that defaults to null, so passing nothing is different from
    /// passing false. The other two flags default to false.
    /// </summary>
    Task<DeviceConfigStreams> DiscoverDevices(IGaldaRelClientLogger clientLogger, bool? useFileCache = null, bool initialRouterDiscoveryFromCacheOnly = false, bool reportStatus = false);

    IEnumerable<AlexaSmartHomeDevice> GetValidAlexaSmartHomeDevices(params string[] requestedScopes);

    Task<ExposeDevicesRequestResult> ExposeDevicesAsync(string eventSourceDescription, string[] scopes, string forScopedUsername, string deviceAddress = null, bool includeEventsInResult = false);

    Task<AlexaEventGatewayResult> SendDoorbellEventAsync(string receiver, int? connectedAccountId, string applianceId);

    /// <summary>
    /// This overload takes the scoped usernames first, as an array.
    /// </summary>
    Task<DeleteDevicesRequestResult> DeleteDevicesAsync(string[] scopedUsernames, bool scopedUsersOnly, string deviceAddress = null, bool includeEventsInResult = false);

    /// <summary>
    /// This overload takes the devices to remove, with the usernames as a trailing params array.
    /// Calling it with no usernames passes an empty array, not null.
    /// </summary>
    Task<DeleteDevicesRequestResult> DeleteDevicesAsync(ICollection<DeletableDevice> devicesToRemove, bool scopedUsersOnly, params string[] forScopedUsernames);

    Task<IEnumerable<DeletableDevice>> GetDeletableDevicesAsync();

    /// <summary>
    /// scopes is a params array after the delay, so a caller can omit it and it then arrives as an
    /// empty array.
    /// </summary>
    Task ExposeDevicesInBackgroundAsync(string eventSourceDescription, string forScopedUsername, TimeSpan delay, params string[] scopes);

    /// <summary>
    /// Returns the endpoint list and also four results through out parameters. Callers must supply
    /// a variable for each, and an implementation must assign all four before it returns.
    /// </summary>
    List<AlexaSmartHomeEndpoint> GetEndpointsToExpose(string deviceAddress, out ExposeDevicesStatus exposeDevicesStatus, out int totalDevicesCount, out int devicesToExposeCount, out List<AlexaSmartHomeDevice> devices, params string[] scopes);

    Systemvariable GetSystemvariable(string name);

    Systemvariable GetSystemvariable(int id);

    AlexaSmartHomeDevice GetAlexaSystemVariableDevice(string name);

    Task<Dictionary<string, Systemvariable>> GetHomematicSystemvariableValue(string iseId);

    List<VirtualRoomGroupDeviceEntry> GetVirtualRoomGroupDevices(string scope);

    /// <summary>
    /// This overload takes params ids and returns a string-to-string dictionary; the next two take
    /// device dictionaries and return MasterValuesQueryResult lists. A call with no arguments binds
    /// here with an empty array.
    /// </summary>
    Task<Dictionary<string, string>> GetHomematicValues(params int[] iseIdList);

    Task<List<MasterValuesQueryResult>> GetHomematicValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, OperationDatapointNameEnum datapointValueType);

    /// <summary>
    /// requiredDatapointValueTypes defaults to null, not to an empty list.
    /// </summary>
    Task<List<MasterValuesQueryResult>> GetHomematicValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, List<OperationDatapointNameEnum> datapointValueTypes, List<OperationDatapointNameEnum> requiredDatapointValueTypes = null);

    Task<bool> ExecuteProgram(string programId);

    IEnumerable<OperatableChannel> GetOperatableChannels(string scope, string room, string roomPrefix, OperationDatapointNameEnum datapointOperation);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaSwitchControlDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaRemoteControlDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaLightDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaSocketDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaLouvreDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaSmokeDetectorDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaShutterDevices(string scope, string requestedRoom, HomematicTradeEnum doorOrWindowTrade);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaMissingShutterDevices(string scope, string requestedRoom, List<HomematicTradeEnum> acceptedTrades);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaWeatherDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaMotionDevices(string scope, string requestedRoom);

    Dictionary<int, AlexaSmartHomeDevice> GetAlexaBatteryDevices(string scope, string requestedRoom);

    Task<List<MasterValuesQueryResult>> GetDeviceMasterValues(Dictionary<int, AlexaSmartHomeDevice> devicesToQuery, List<string> masterValuenames, List<OperationDatapointNameEnum> additionalDatapointValueTypes);

    /// <summary>
    /// The signature and defaults match IDeviceRepository.GetHomematicChannels. Defaults declared
    /// on an interface apply only to calls made through an interface-typed reference; a call
    /// through the implementing class uses that class's defaults. channelAddress defaults to an
    /// empty string, not null.
    /// </summary>
    IEnumerable<Channel> GetHomematicChannels(bool operatableOnly = true, bool applyUserFilters = true, string channelAddress = "");

    List<Channel> PossiblyUpdateChannelName(IReadOnlyCollection<Channel> channels);

    IEnumerable<AlexaSmartHomeDevice> GetAllValidAlexaSmartHomeDevices();

    /// <summary>
    /// The full namespace fixes which HomematicProgram type is meant, whatever the other imported
    /// namespaces contain.
    /// </summary>
    IEnumerable<DALDANEX.Homematic.ApiClient.Models.XmlApi.HomematicProgram> GetHomematicPrograms();

    IEnumerable<Room> GetHomematicRooms();

    IEnumerable<Systemvariable> GetHomematicSystemvariables(List<int> queryIds = null);

    Task<Stream> GetVirtualEntertainmentDeviceStream(VirtualEntertainmentDevice veDevice);

    IEnumerable<EntertainmentDeviceTvChannel> GetEntertainmentChannels();

    Task ExecuteVirtualEntertainmentDeviceCommand(VirtualEntertainmentDevice device, string deviceCommand, string deviceCommandParams, string[] deviceParameterArray, DeviceAction parameter);

    #endregion


}
