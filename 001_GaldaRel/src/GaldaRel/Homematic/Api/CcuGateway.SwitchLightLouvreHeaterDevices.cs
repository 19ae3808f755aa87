/*
 * Builds lookups of Alexa smart home devices, each starting from GetValidAlexaSmartHomeDevices and
 * keeping only real devices, except the system variable lookup, which keeps sysvar devices. Switch
 * and remote control devices are chosen by the property attribute of their first operatable
 * channel. Socket, light and louvre devices are chosen by a trade name read from the client
 * configuration. Heater devices are chosen by thermostat type. The results are narrowed to
 * channels in the requested room that expose a given operation datapoint, and are keyed by channel
 * ise id, except heater results, which are keyed by device ise id. Unless state channels are
 * requested, heater results are pruned in two passes so that more specific devices hide broader
 * ones sharing a room.
 */
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes;
using DALDANEX.DependencyInjection.Attributes;
using Newtonsoft.Json;
using GaldaRel.Extensions;
using System.Xml.Linq;


namespace GaldaRel.Homematic.Api
{
    public partial class CcuGateway : ICcuGateway
    {        
        #region Public Methods

        /// <summary>
        /// Gets the alexa switch control devices.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="requestedRoom"></param>
        /// <returns></returns>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaSwitchControlDevices(string scope, string requestedRoom)
        {
            // Keyed by channel ise id, so one device appears once per qualifying channel, under
            // several keys.
            var switchControlDevices = new Dictionary<int, AlexaSmartHomeDevice>();

            var shds = GetValidAlexaSmartHomeDevices(scope);

            // Sysvar devices are dropped here; only real devices can be switch controls.
            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // The kind is decided by the first operatable channel alone; the Any check keeps First
            // from throwing on a device with no channels, which is skipped.
            var realSwitchControlDevices = rds.Where(rd =>
                rd.OperatableChannels.Any() && rd.OperatableChannels.First().Device.DevicePropertyInfo.PropertyAttribute is SwitchControlAttribute);

            foreach (var swicthControlDevice in realSwitchControlDevices)
            {
                // A null or empty room keeps every channel; otherwise the channel's room list must
                // contain the requested room, matched ignoring case.
                var relevantChannels =
                    swicthControlDevice.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    // Only channels that can be switched on, i.e. that carry a turnOn datapoint,
                    // are offered.
                    if (rc.OperationDatapointIseIds.Any(odpii =>  odpii.Key.Equals(OperationDatapointNameEnum.turnOn)))
                    {
                        // TryAdd leaves an existing key untouched, so if two devices report the
                        // same channel id, the first one enumerated wins.
                        switchControlDevices.TryAdd(rc.ChannelIseId, swicthControlDevice);
                    }
                }
            }

            return switchControlDevices;
        }

        /// <summary>
        /// Gets the alexa remote control devices.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="requestedRoom"></param>
        /// <returns></returns>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaRemoteControlDevices(string scope, string requestedRoom)
        {
            var remoteControlDevices = new Dictionary<int, AlexaSmartHomeDevice>();

            var shds = GetValidAlexaSmartHomeDevices(scope);

            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // Same selection as the switch control lookup, but the first channel's attribute must
            // be RemoteControlAttribute.
            var realRemoteControlDevices = rds.Where(rd => rd.OperatableChannels.Any() &&
                                                              rd.OperatableChannels.First().Device.DevicePropertyInfo.PropertyAttribute is RemoteControlAttribute);

            foreach (var remoteControlDevice in realRemoteControlDevices)
            {
                var relevantChannels =
                    remoteControlDevice.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    // Remote control channels also qualify through a turnOn datapoint.
                    if (rc.OperationDatapointIseIds.Any(odpii => odpii.Key.Equals(OperationDatapointNameEnum.turnOn)))
                    {
                        remoteControlDevices.TryAdd(rc.ChannelIseId, remoteControlDevice);
                    }
                }
            }

            return remoteControlDevices;
        }

        /// <summary>
        /// Gets the alexa socket devices.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="requestedRoom"></param>
        /// <returns></returns>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaSocketDevices(string scope, string requestedRoom)
        {
            var socketDevices = new Dictionary<int, AlexaSmartHomeDevice>();

            // Yields an empty string when the configuration, its trade map or the Socket entry is
            // missing.
            var socketTrade = this.ClientConfiguration?.HomematicTrades?.ContainsKey(HomematicTradeEnum.Socket) == true ? this.ClientConfiguration.HomematicTrades[HomematicTradeEnum.Socket] : string.Empty;

            if (string.IsNullOrEmpty(socketTrade))
            {
                // Without a configured socket trade, no device lookup is made and an empty result
                // is returned.
                return socketDevices;
            }

            var shds = GetValidAlexaSmartHomeDevices(scope);

            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // Sockets are picked by trade membership, ignoring case, rather than by a channel
            // attribute.
            var switchControlDevices = rds.Where(rd => rd.Trades.Contains(socketTrade, StringComparison.OrdinalIgnoreCase));

            foreach (var switchControlDevice in switchControlDevices)
            {
                var relevantChannels =
                    switchControlDevice.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    // Socket channels qualify through a queryOnOffState datapoint instead of
                    // turnOn, so state-only channels are included.
                    if (rc.OperationDatapointIseIds.Any(odpii =>  odpii.Key.Equals(OperationDatapointNameEnum.queryOnOffState)))
                    {
                        socketDevices.TryAdd(rc.ChannelIseId, switchControlDevice);
                    }
                }
            }

            return socketDevices;
        }

        /// <summary>
        /// Gets the alexa system variable device.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public AlexaSmartHomeDevice GetAlexaSystemVariableDevice(string name)
        {
            // Passes an empty scope, then returns the first sysvar device whose friendly name
            // equals name ignoring case, or null when none matches.
            var svd = GetValidAlexaSmartHomeDevices(string.Empty)
                .Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.SysvarDevice)
                .FirstOrDefault(shd => shd.FriendlyName.Equals(name, StringComparison.OrdinalIgnoreCase));
            return svd;
        }

        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaLightDevices(string scope, string requestedRoom)
        {
            var lightDevices = new Dictionary<int, AlexaSmartHomeDevice>();

            // Same fallback as the socket trade: any missing piece of configuration gives an empty
            // string.
            var lightTrade = this.ClientConfiguration?.HomematicTrades?.ContainsKey(HomematicTradeEnum.Light) == true ? this.ClientConfiguration.HomematicTrades[HomematicTradeEnum.Light] : string.Empty;

            if (string.IsNullOrEmpty(lightTrade))
            {
                // No light trade configured means no lights, without querying devices.
                return lightDevices;
            }

            var shds = GetValidAlexaSmartHomeDevices(scope);

            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // Lights are real devices whose trades include the configured light trade, ignoring
            // case.
            var lightControlDevices = rds.Where(rd => rd.Trades.Contains(lightTrade, StringComparison.OrdinalIgnoreCase));

            foreach (var lightControlDevice in lightControlDevices)
            {
                var relevantChannels =
                    lightControlDevice.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    // A light channel counts if its on/off state can be queried.
                    if (rc.OperationDatapointIseIds.Any(odpii =>  odpii.Key.Equals(OperationDatapointNameEnum.queryOnOffState)))
                    {
                        lightDevices.TryAdd(rc.ChannelIseId, lightControlDevice);
                    }
                }
            }

            return lightDevices;
        }

        /// <summary>
        /// Gets the alexa louvre devices.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="requestedRoom"></param>
        /// <returns></returns>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaLouvreDevices(string scope, string requestedRoom)
        {
            var louvreDevices = new Dictionary<int, AlexaSmartHomeDevice>();

            // Reads the louvre trade with the same null-tolerant lookup used for sockets and
            // lights.
            var louvreTrade = this.ClientConfiguration?.HomematicTrades?.ContainsKey(HomematicTradeEnum.Louvre) == true ? this.ClientConfiguration.HomematicTrades[HomematicTradeEnum.Louvre] : string.Empty;

            if (string.IsNullOrEmpty(louvreTrade))
            {
                // Returns early with an empty result when no louvre trade is configured.
                return louvreDevices;
            }

            var shds = GetValidAlexaSmartHomeDevices(scope);

            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // Louvres are picked by trade membership, ignoring case.
            var louvreControlDevices = rds.Where(rd => rd.Trades.Contains(louvreTrade, StringComparison.OrdinalIgnoreCase));

            foreach (var louvreControlDevice in louvreControlDevices)
            {
                var relevantChannels =
                    louvreControlDevice.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    // Louvre channels also qualify through queryOnOffState.
                    if (rc.OperationDatapointIseIds.Any(odpii =>  odpii.Key.Equals(OperationDatapointNameEnum.queryOnOffState)))
                    {
                        louvreDevices.TryAdd(rc.ChannelIseId, louvreControlDevice);
                    }
                }
            }

            return louvreDevices;
        }

        /// <summary>
        /// Gets the alexa heater devices.
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="requestedRoom"></param>
        /// <param name="getResultsForStateChannels"></param>
        /// <returns></returns>
        public Dictionary<int, AlexaSmartHomeDevice> GetAlexaHeaterDevices(string scope, string requestedRoom,
            bool getResultsForStateChannels)
        {
            var shds = GetValidAlexaSmartHomeDevices(scope);

            var rds = shds.Where(shd => shd.AlexaSmartHomeDeviceType == AlexaSmartHomeDeviceTypeEnum.RealDevice);

            // Only normal and room thermostats are heater candidates; other thermostat types are
            // dropped.
            var qds = rds.Where(rd => rd.ThermostateDeviceType == ThermostateDeviceTypeEnum.NormalThermostate || rd.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate);

            // Fill the list with all devices, both room devices as the individual ones.
            var devices = new Dictionary<int, AlexaSmartHomeDevice>();
            foreach (var qd in qds)
            {
                var relevantChannels =
                    qd.OperatableChannels.Where(oc =>
                        string.IsNullOrEmpty(requestedRoom) || oc.Rooms.Contains(requestedRoom, StringComparison.OrdinalIgnoreCase));

                foreach (var rc in relevantChannels)
                {
                    if (rc.OperationDatapointIseIds.Any(odpii =>
                            odpii.Key.Equals(OperationDatapointNameEnum.setTargetTemperature)))
                    {
                        // Keyed by device ise id, so several qualifying channels of one device
                        // collapse to a single entry.
                        devices.TryAdd(rc.Device.IseId, qd);
                    }
                }
            }

            // Remove all devices that have a heater control device inside the same room directly assigend as device.
            // On Alexa the more specific settings work better if the parent thermostate device is removed.
            var heaterControlDevices = devices.Where(qd => qd.Value.IsVirtualHeaterGroupDevice);
            // Materialized with ToList, while the group query stays lazy; the ids to hide are
            // collected first and removed after the loops, so the dictionary is never changed
            // while being enumerated.
            var heaterDevicesToBeRemoved = devices.Where(qd => !qd.Value.IsVirtualHeaterGroupDevice).ToList();
            var hiddenDeviceIseIds = new List<int>();
            // When state channels are requested, both pruning passes are skipped and every
            // collected device is returned.
            if (!getResultsForStateChannels)
            {
                foreach (var hcd in heaterControlDevices)
                {
                    // Example: a group device in "Kitchen" and a normal thermostat in "kitchen"
                    // and "Hall" share a room ignoring case, so the thermostat's key is marked for
                    // removal.
                    var roomNames = hcd.Value.Rooms.ToList();
                    foreach (var hdtbr in heaterDevicesToBeRemoved)
                    {
                        foreach (var roomName in roomNames)
                        {
                            if (hdtbr.Value.Rooms.Contains(roomName, StringComparison.OrdinalIgnoreCase) &&
                                devices.ContainsKey(hdtbr.Key))
                            {
                                hiddenDeviceIseIds.Add(hdtbr.Key);
                                // Stops checking further rooms of this device once it is marked;
                                // another group device may still mark it again.
                                break;
                            }
                        }
                    }
                }

                // Distinct removes the repeats left when several group devices share a room with
                // the same device.
                foreach (var hiddenDeviceIseId in hiddenDeviceIseIds.Distinct()) 
                    devices.Remove(hiddenDeviceIseId);
            }

            // This lazy query runs after the first pass's removals, so it only sees devices that
            // survived.
            var roomThermostateDevices = devices.Where(qd => qd.Value.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate);
            // Everything that is not a room thermostat, including any virtual heater group device
            // left over, can be hidden by a room thermostat in the same room.
            var thermostateDevicesToBeRemoved = devices.Where(qd => !(qd.Value.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate)).ToList();
            // Reset so ids from the first pass are not processed again.
            hiddenDeviceIseIds = new List<int>();
            if (!getResultsForStateChannels)
            {
                foreach (var hcd in roomThermostateDevices)
                {
                    var roomNames = hcd.Value.Rooms.ToList();
                    foreach (var hdtbr in thermostateDevicesToBeRemoved)
                    {
                        foreach (var roomName in roomNames)
                        {
                            if (hdtbr.Value.Rooms.Contains(roomName, StringComparison.OrdinalIgnoreCase) &&
                                devices.ContainsKey(hdtbr.Key))
                            {
                                // Marks a device sharing a room with a room thermostat; the break
                                // again limits each device to one mark per room thermostat.
                                hiddenDeviceIseIds.Add(hdtbr.Key);
                                break;
                            }
                        }
                    }
                }

                // Duplicates are removed before applying the removals, as in the first pass.
                foreach (var hiddenDeviceIseId in hiddenDeviceIseIds.Distinct()) 
                    devices.Remove(hiddenDeviceIseId);
            }


            // The result holds the most specific heater per room unless state channels were
            // requested.
            return devices;
        }
        #endregion
    }
}
