/*
 * Gathers the CCU gateway's injected services, the XML API endpoint addresses and its per-client
 * state, and filters the Alexa smart home device list into typed views. Endpoint URIs are resolved
 * against ClientConfiguration.HomematicXmlApiUri on every access. ClientConfiguration also
 * supplies the trade names used by the shutter filters. Each device query gets the valid devices
 * for one scope from GetValidAlexaSmartHomeDevices and keeps real devices that have a given trade,
 * action or datapoint. It then returns a dictionary that maps each channel that passes the room
 * and datapoint checks to its owning device. System variables are looked up in the list that
 * DeviceRepository returns.
 */
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Rega;
using GaldaRel.Homematic.Rega.Interfaces;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc.Manager;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.HConnect.Backend.ApiClient;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace GaldaRel.Homematic.Api
{
    [AutoRegisterTransient(typeof(ICcuGateway))]
    public partial class CcuGateway : ICcuGateway
    {
        #region Properties

        // Private
        private const string VirtualEntertainmentDeviceCommandUrl = "addons/xmlapi/hconnectEntertain.cgi";

        /// <summary>
        /// Used only to resolve IRpcClientInstanceManager inside RpcClients, at the moment the
        /// property is read.
        /// </summary>
        private IServiceProvider ServiceProvider { get; }
        private IGatewayNetworkConfiguration NetworkConfiguration { get; }
        private IHttpClientFactory HttpClientFactory { get; }
        private IRegaScripts RegaScripts { get; }
        private IHConnectRouter Router { get; }
        /// <summary>
        /// Unlike the URIs below, this is a bare path with a leading slash. Resolving it against a
        /// base URI therefore starts at the host root and drops any base path.
        /// </summary>
        private static String VersionUrl
        {
            get
            {
                return "/addons/xmlapi/version.cgi";
            }
        }
        private Uri StateUri
        {
            get
            {
                return new Uri(ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/state.cgi");
            }
        }
        private Uri SysvarUri
        {
            get
            {
                return new Uri(ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/sysvar.cgi");
            }
        }
        private Uri ProgramUri
        {
            get
            {
                return new Uri(ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/runprogram.cgi");
            }
        }
        private Uri MasterValuesUri
        {
            get
            {
                return new Uri(ClientConfiguration.HomematicXmlApiUri, "addons/xmlapi/mastervalue.cgi");
            }
        }
        /// <summary>
        /// Each read builds a new UriBuilder from the current StateUri. A caller can set Query on
        /// it without touching what other callers get, and a changed HomematicXmlApiUri takes
        /// effect at once.
        /// </summary>
        private UriBuilder StateUriBuilder
        {
            get
            {
                return new UriBuilder(StateUri);
            }
        }
        private UriBuilder SysvarUriBuilder
        {
            get
            {
                return new UriBuilder(SysvarUri);
            }
        }
        private UriBuilder ProgramUriBuilder
        {
            get
            {
                return new UriBuilder(ProgramUri);
            }
        }
        private UriBuilder MasterValuesUriBuilder
        {
            get
            {
                return new UriBuilder(MasterValuesUri);
            }
        }
        /// <summary>
        /// GetRequiredService throws if no IRpcClientInstanceManager is registered. ToList gives
        /// the caller its own list, built again on each read, of the clients for the configured
        /// username.
        /// </summary>
        private List<XmlRpc.RpcClient> RpcClients
        {
            get
            {
                var rpcClientInstanceManager = ServiceProvider.GetRequiredService<IRpcClientInstanceManager>();
                return rpcClientInstanceManager.RpcClientsOfUser(ClientConfiguration.Username).ToList();
            }
        }

        public HttpClient HttpClient { get; }
        public IDeviceRepository DeviceRepository { get; private set; }
        /// <summary>
        /// Null whenever DeviceRepository has not been set; otherwise whatever the repository
        /// returns on this call.
        /// </summary>
        public ProgramList ProgramList
        {
            get
            {
                return DeviceRepository?.GetProgramList();
            }
        }
        public Models.HConnectClientConfiguration ClientConfiguration { get; private set; }
        private Models.ClientLog.IGaldaRelClientLog ClientLog { get; }
        public Microsoft.Extensions.Logging.ILogger Logger { get; private set; }
        private Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get; }
        private List<GaldaRel.Models.Smarthome.Entertainment.Models.EntertainmentDeviceTvChannel> DiscoveredChannels { get; set; }
        public List<GaldaRel.Models.Smarthome.Entertainment.Models.VirtualEntertainmentDevice> DiscoveredEntertainmentDevices { get; set; }
        public string ConfigFilename { get; set; }
        public string RuntimeConfigFilename { get; set; }
        public string AccountSecret { get; set; }
        public string WatchChannelForEvents { get; set; }
        public DateTime? WatchChannelForEventsUntil { get; set; }
        /// <summary>
        /// Returns the watched channel only while a deadline is set, has not passed and a channel
        /// name is present; otherwise it returns an empty string. Example: WatchChannelForEvents
        /// "X" with a deadline five minutes ahead yields "X", and the same settings read after the
        /// deadline yield "".
        /// </summary>
        public string CurrentlyWatchingEventsForChannel
        {
            get
            {
                if (WatchChannelForEventsUntil == null)
                {
                    return string.Empty;
                }

                // The null case has already returned, so the MinValue fallback is never used. This
                // only turns the nullable value into a plain DateTime.
                var currentlyWatchingEventsForChannelUntilNonNullable = WatchChannelForEventsUntil ?? DateTime.MinValue;

                // Compared with DateTime.Now, which is local time, so the deadline is only
                // meaningful if it is stored in local time as well.
                if (DateTime.Now > currentlyWatchingEventsForChannelUntilNonNullable)
                {
                    return string.Empty;
                }

                if (!string.IsNullOrEmpty(WatchChannelForEvents))
                {
                    return WatchChannelForEvents;
                }
                return string.Empty;
            }
        }
        public DateTime LastSeen { get; set; }
        public DateTime LastPing { get; set; }
        private DateTime? LastRealDeviceDiscovery { get; set; }
        public DateTime? LastDequeuedAt { get; set; }

        /// <summary>
        /// Flattens every visible virtual room group into one entry per operatable channel. Ids are
        /// numbered from 0 across all groups in enumeration order. Example: groups with 2 and 3
        /// channels give ids 0 to 4. Hidden groups use up no ids.
        /// </summary>
        public List<VirtualRoomGroupDeviceEntry> GetVirtualRoomGroupDevices(string scope)
        {
            var result = new List<VirtualRoomGroupDeviceEntry>();

            var validAlexaSmartHomeDevices = GetValidAlexaSmartHomeDevices(new string[] { scope });

            var vrgDevices = validAlexaSmartHomeDevices.Where(shd => shd.IsVirtualRoomGroupDevice);

            int id = 0;
            foreach (var device in vrgDevices.Where(gd => gd.Hide == false))
            {
                var groupname = device.FriendlyName;
                var groupType = device.VirtualGroupType;
                var groupRoom = device.VirtualGroupRoom;

                foreach (var operatableChannel in device.OperatableChannels)
                {
                    var channelname = operatableChannel.FriendlyName;

                    // The flags depend only on the group type. Lights can only be switched. Heater
                    // adds a target temperature, and Louvres adds a percentage. Any other type
                    // gets all three flags false and the label "Unbekannt".
                    bool turnOnOff = groupType == VirtualGroupTypeEnum.Lights || groupType == VirtualGroupTypeEnum.Heater || groupType == VirtualGroupTypeEnum.Louvres;

                    bool targetTemperature = groupType == VirtualGroupTypeEnum.Heater;

                    bool percentage = groupType == VirtualGroupTypeEnum.Louvres;

                    result.Add(new VirtualRoomGroupDeviceEntry
                    {
                        Id = id,
                        Groupname = groupname,
                        Channelname = channelname,
                        GroupType = groupType switch
                        {
                            VirtualGroupTypeEnum.Lights => "Licht",
                            VirtualGroupTypeEnum.Heater => "Heizung",
                            VirtualGroupTypeEnum.Louvres => "Jalousie",
                            _ => "Unbekannt",
                        },
                        GroupRoom = groupRoom,
                        TurnOnOff = turnOnOff,
                        SetTargetTemperature = targetTemperature,
                        SetPercentage = percentage
                    });
                    // Incremented only after an entry is added, so ids stay contiguous.
                    id++;
                }
            }            

            return result;
        }
        /// <summary>
        /// Returns real devices whose trades pass ContainsNone against the configured names of the
        /// accepted trades. Results are keyed by the ISE id of each channel that is in the
        /// requested room and has a queryOnOffState datapoint.
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaMissingShutterDevices(string scope, string requestedRoom, List<GaldaRel.Enums.HomematicTradeEnum> acceptedTrades)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var acceptedTradesStrings = new List<string>();
            foreach (var acceptedTrade in acceptedTrades)
            {
                // The null-coalescing operator binds tighter than the conditional, so this reads
                // as (ContainsKey … ?? false) ? lookup : "". A missing configuration, trade
                // dictionary or key yields an empty string, and that trade is skipped.
                var acceptedTradeString = ClientConfiguration?.HomematicTrades?.ContainsKey(acceptedTrade) ?? false ? ClientConfiguration.HomematicTrades[acceptedTrade] : string.Empty;
                if (!string.IsNullOrEmpty(acceptedTradeString))
                {
                    acceptedTradesStrings.Add(acceptedTradeString);
                }
            }

            // If no accepted trade maps to a configured name, the result is empty. Without this
            // check an empty list would reach the ContainsNone filter.
            if (!acceptedTradesStrings.Any())
            {
                return result;
            }

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsHavingNoneOfTheGivenTrades = realDevicesAlexaShs.Where(rd => rd.Trades.ContainsNone(acceptedTradesStrings, StringComparison.OrdinalIgnoreCase));

            foreach (var alexaSh in realDevicesAlexaShsHavingNoneOfTheGivenTrades)
            {
                // A null or empty requestedRoom keeps every channel; otherwise the channel's Rooms
                // are matched against it ignoring case.
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.Equals(GaldaRel.Enums.OperationDatapointNameEnum.queryOnOffState)))
                    {
                        // TryAdd keeps the first device seen for a channel id, and any later
                        // device with the same id is ignored without error.
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Keeps real devices whose trades contain the configured name for doorOrWindowTrade,
        /// matched ignoring case. If that trade has no non-empty configured name, the result is
        /// empty before any device is loaded.
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaShutterDevices(string scope, string requestedRoom, GaldaRel.Enums.HomematicTradeEnum doorOrWindowTrade)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var shutterTrade = ClientConfiguration?.HomematicTrades?.ContainsKey(doorOrWindowTrade) ?? false ? ClientConfiguration.HomematicTrades[doorOrWindowTrade] : string.Empty;
            if (string.IsNullOrEmpty(shutterTrade))
            {
                return result;
            }

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsHavingShutterTrade = realDevicesAlexaShs.Where(rd => rd.Trades.Contains(shutterTrade, StringComparison.OrdinalIgnoreCase));

            foreach (var alexaSh in realDevicesAlexaShsHavingShutterTrade)
            {
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    // Only channels that expose a queryOnOffState datapoint are included; the
                    // others in the room are skipped.
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.Equals(GaldaRel.Enums.OperationDatapointNameEnum.queryOnOffState)))
                    {
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Selects real devices whose Actions contain "queryWeather" and keys them by channel. The
        /// channel must match the room filter and have at least one datapoint whose enum name
        /// starts with "query".
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaWeatherDevices(string scope, string requestedRoom)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsWeatherStation = realDevicesAlexaShs.Where(rd => rd.Actions.Contains("queryWeather", StringComparison.OrdinalIgnoreCase));

            foreach (var alexaSh in realDevicesAlexaShsWeatherStation)
            {
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    // The check is on the enum member's name text, not its value. Any query
                    // datapoint qualifies, for example queryLowbat or queryOnOffState, not only
                    // weather readings.
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.ToString().StartsWith("query", StringComparison.OrdinalIgnoreCase)))
                    {
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// DeviceRepository must be set before this call, because it is used without a null check.
        /// A null sysvar list or a null variable collection returns null, as does a missing name.
        /// The first variable whose name matches ignoring case wins.
        /// </summary>
        public Systemvariable GetSystemvariable(string name)
        {
            var sysvarList = DeviceRepository.GetSysvarList();
            if (sysvarList == null)
            {
                return null;
            }
            var sysvarListSysvars = sysvarList.SystemVariables;
            if (sysvarListSysvars == null)
            {
                return null;
            }
            return sysvarListSysvars.FirstOrDefault(sv => sv.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// IseId is held as a string, so the id is compared by its exact text. Id 1234 matches
        /// "1234" but not "01234". Null inputs return null in the same way as the name overload.
        /// </summary>
        public Systemvariable GetSystemvariable(int id)
        {
            var sysvarList = DeviceRepository.GetSysvarList();

            if (sysvarList == null)
            {
                return null;
            }

            var sysvarListSysvars = sysvarList.SystemVariables;
            if (sysvarListSysvars == null)
            {
                return null;
            }

            return sysvarListSysvars.FirstOrDefault(sv => sv.IseId == id.ToString());
        }
        private Manager.Interfaces.IDatapointStateManager DatapointStateManager { get; }
        private DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces.IAlexaEventGateway AlexaEventGateway { get; }
        /// <summary>
        /// Exposes the same IDatapointStateManager instance that is held privately, not a copy.
        /// </summary>
        public Manager.Interfaces.IDatapointStateManager DeviceStateList { get => DatapointStateManager; }

        /// <summary>
        /// Same selection pattern as the weather query, but the device's Actions must contain
        /// "querySmokeState". A channel still qualifies through any datapoint whose name starts
        /// with "query".
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaSmokeDetectorDevices(string scope, string requestedRoom)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsHavingSmokeFunctionality = realDevicesAlexaShs.Where(rd => rd.Actions.Contains("querySmokeState", StringComparison.OrdinalIgnoreCase));

            foreach (var alexaSh in realDevicesAlexaShsHavingSmokeFunctionality)
            {
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.ToString().StartsWith("query", StringComparison.OrdinalIgnoreCase)))
                    {
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Same selection pattern, with the device filter on the "queryMotion" action. Each channel
        /// that passes the room filter and has any query datapoint is mapped to its device.
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaMotionDevices(string scope, string requestedRoom)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsHavingMotionFunctionality = realDevicesAlexaShs.Where(rd => rd.Actions.Contains("queryMotion", StringComparison.OrdinalIgnoreCase));

            foreach (var alexaSh in realDevicesAlexaShsHavingMotionFunctionality)
            {
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.ToString().StartsWith("query", StringComparison.OrdinalIgnoreCase)))
                    {
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// The device filter requires some channel, in any room, to have a queryLowbat datapoint.
        /// The per-channel check then applies the room filter. A device whose low-battery channel
        /// lies in another room therefore passes the first filter but adds no entries.
        /// </summary>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaBatteryDevices(string scope, string requestedRoom)
        {
            var result = new Dictionary<int, AlexaSmartHomeDevice>();

            var validAlexaShs = GetValidAlexaSmartHomeDevices(new string[] { scope });
            var realDevicesAlexaShs = validAlexaShs.Where(shd => shd.AlexaSmartHomeDeviceType == GaldaRel.Enums.AlexaSmartHomeDeviceTypeEnum.RealDevice);
            var realDevicesAlexaShsHavingBatteryFunctionality = realDevicesAlexaShs.Where(rd => rd.OperatableChannels.Any(oc => oc.OperationDatapointIseIds.ContainsKey(GaldaRel.Enums.OperationDatapointNameEnum.queryLowbat)));

            foreach (var alexaSh in realDevicesAlexaShsHavingBatteryFunctionality)
            {
                foreach (var operatableChannel in alexaSh.OperatableChannels.Where(oc => string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase)))
                {
                    // Compares the enum name with "queryLowbat" ignoring case. For enum names this
                    // picks out the same channels as a ContainsKey check on queryLowbat.
                    if (operatableChannel.OperationDatapointIseIds.Any(odpii => odpii.Key.ToString().Equals("queryLowbat", StringComparison.OrdinalIgnoreCase)))
                    {
                        result.TryAdd(operatableChannel.ChannelIseId, alexaSh);
                    }
                }
            }

            return result;
        }

        #endregion Properties
    }
}
