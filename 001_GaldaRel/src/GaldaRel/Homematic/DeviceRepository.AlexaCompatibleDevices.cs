/*
 * Assembles the smart-home device list offered to Alexa from the repository's device, channel and
 * datapoint maps, and also reports validation failures and lists filtered Homematic channels.
 * GetAlexaCompatibleDevices first marks every channel of unsupported devices as ignored in
 * IgnoredDeviceChannels, which is then passed into each device's own GetAlexaCompatibleDevices
 * call. It then gathers devices from operateable devices, then hidden devices, optionally removes
 * normal thermostats, appends special, program, sysvar, control sysvar, doorbell and virtual
 * entertainment devices, and finally builds room group devices for lights, heater and louvres. The
 * order matters because each group step receives the list accumulated so far. GetHomematicChannels
 * filters the channels of operateable devices by operability, address, excluded remote-control
 * rooms and room thermostat usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Models;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.NetConfig;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Collects InvalidObjectReason from invalid devices, channels and datapoints, with a null
        /// reason becoming an empty string, and joins them with newlines. Distinct runs separately
        /// on each map, so a reason shared by a device and a channel appears twice. With no invalid
        /// objects the result is an empty string.
        /// </summary>
        public string GetValidationResultsDistinct()
        {
            var userResults = _devicesByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => r.Value.InvalidObjectReason ?? "").Distinct();
            var enumResults = _channelsByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => r.Value.InvalidObjectReason ?? "").Distinct();
            var datapointResults = _datapointsByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => r.Value.InvalidObjectReason ?? "").Distinct().ToList();

            var list = userResults.ToList();
            list.AddRange(enumResults);
            list.AddRange(datapointResults);

            var result = string.Join(Environment.NewLine, list);

            return result;
        }
        /// <summary>
        /// One line per invalid object, with no de-duplication, ordered devices, then channels,
        /// then datapoints, such as "ISE_ID: 1234: reason". A null reason leaves nothing after the
        /// second colon.
        /// </summary>
        public string GetValidationResults()
        {
            var userResults = _devicesByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => $"ISE_ID: {r.Value.IseId}: {r.Value.InvalidObjectReason}");
            var enumResults = _channelsByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => $"ISE_ID: {r.Value.IseId}: {r.Value.InvalidObjectReason}");
            var datapointResults = _datapointsByIseId.Where(kvp => kvp.Value.InvalidObject).Select(r => $"ISE_ID: {r.Value.IseId}: {r.Value.InvalidObjectReason}").ToList();

            var list = userResults.ToList();
            list.AddRange(enumResults);
            list.AddRange(datapointResults);

            var result = string.Join(Environment.NewLine, list);

            return result;
        }



        /// <summary>
        /// Any exception is logged and swallowed. The returned result then lacks the device lists,
        /// because these are only assigned at the end of the try block.
        /// </summary>
        public async Task<AlexaCompatibleDevicesResult> GetAlexaCompatibleDevices()
        {
            var clientLogger = Gateway.CreateClientLogger(LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.Devicelist);
            clientLogger.Log(LogEntryActionTypeEnum.CreateDevicelist, "Started to create devicelist");

            var result = new AlexaCompatibleDevicesResult();

            try
            {
                // Each channel of an unsupported device is recorded under its original name with
                // the reason DeviceTypeNotSupported before any device is converted. The device
                // conversions below receive this collection.
                var unsupportedDevices = UnsupportedDevices().ToList();
                foreach (var unsupportedDevice in unsupportedDevices)
                {
                    foreach (var channel in unsupportedDevice.Channels)
                    {
                        IgnoredDeviceChannels.Add(unsupportedDevice, channel.Originalname, IgnoredDeviceChannelReason.DeviceTypeNotSupported, true);
                    }
                }

                Logger.LogInformation("Repository is creating default Homematic devices. Devicelist follows");

                int createdDefault = 0;
                List<AlexaSmartHomeDevice> alexaCompatibleDevices = new List<AlexaSmartHomeDevice>();

                // Passes true, the same argument that GetHomematicChannels passes on as
                // applyUserFilters.
                var operatorDevices = OperateableDevices(true).ToList();
                foreach (var dev in operatorDevices)
                {
                    var list = dev.GetAlexaCompatibleDevices(clientLogger, IgnoredDeviceChannels, ClientConfiguration, Logger);
                    if (list.Any())
                    {
                        list.LogDevices(Logger);
                        foreach (var alexaSmartHomeDevice in list)
                        {
                            // A candidate is dropped when an earlier entry has the same friendly
                            // name and the same scope. The first device seen therefore wins, and
                            // equal names in different scopes are both kept.
                            var exists = alexaCompatibleDevices.Any(acd => acd.FriendlyName == alexaSmartHomeDevice.FriendlyName && acd.SameScope(alexaSmartHomeDevice));
                            if (!exists)
                            {
                                createdDefault++;
                                alexaCompatibleDevices.Add(alexaSmartHomeDevice);
                            }
                        }
                    }
                }

                var hiddenDevices = HiddenDevices().ToList();
                int createdHidden = 0;

                // Hidden devices are processed after operateable ones, so an operateable device
                // always takes precedence over a hidden device of the same name.
                foreach (var dev in hiddenDevices)
                {
                    var list = dev.GetAlexaCompatibleDevices(clientLogger, IgnoredDeviceChannels, ClientConfiguration, Logger);
                    if (list.Any())
                    {
                        list.LogDevices(Logger);
                        foreach (var alexaSmartHomeDevice in list)
                        {
                            // Unlike the check above, this ignores scope: a hidden device whose
                            // friendly name matches any earlier entry is skipped. Kept ones are
                            // flagged Hide before they are added.
                            var exists = alexaCompatibleDevices.Any(acd => acd.FriendlyName == alexaSmartHomeDevice.FriendlyName);
                            if (!exists)
                            {
                                createdHidden++;
                                alexaSmartHomeDevice.Hide = true;
                                alexaCompatibleDevices.Add(alexaSmartHomeDevice);
                            }
                        }
                    }
                }

                #region Normal thermostates

                // Runs before special, program, sysvar and group devices are appended, so only the
                // default and hidden devices collected so far are affected.
                if(ClientConfiguration.RoomThermostateHandling.RemoveNormalThermostates)
                {
                    RemoveNormalThermostates(alexaCompatibleDevices);
                }

                #endregion

                Logger.LogInformation("Repository has created {DefaultDevicesCreated} default Homematic devices", createdDefault);
                Logger.LogInformation("Repository has {HiddenDevicesCreated} hidden Homematic devices", createdHidden);

                var config = ClientConfiguration;

                // Entry names are matched ignoring case, and the first match wins. A missing entry
                // yields null, which skips that group type below.
                var lightsGroupConfig = config.SpecialRoomDeviceConfiguration.FirstOrDefault(cfg => cfg.Name.Equals("Lights", StringComparison.OrdinalIgnoreCase));
                var heaterGroupConfig = config.SpecialRoomDeviceConfiguration.FirstOrDefault(cfg => cfg.Name.Equals("Heater", StringComparison.OrdinalIgnoreCase));
                var louvresGroupConfig = config.SpecialRoomDeviceConfiguration.FirstOrDefault(cfg => cfg.Name.Equals("Louvres", StringComparison.OrdinalIgnoreCase));

                // Special devices are added only when heater boosting is enabled, using the
                // discovery utterance and description from the configuration.
                if (config.HeaterConfiguration.AddBoostingForHeaters)
                {
                    alexaCompatibleDevices.AddRange(CreateSpecialDevices(config.DeviceDiscoveryUtterance, config.DeviceDiscoveryDescription));
                }

                alexaCompatibleDevices.AddRange(CreateProgramDevices());
                alexaCompatibleDevices.AddRange(CreateSysvarDevices());
                alexaCompatibleDevices.AddRange(CreateControlSysvarDevices(config));
                alexaCompatibleDevices.AddRange(CreateDoorbellEventSourceDevices());

                // Awaited call. Besides the smart-home devices, its result supplies the TV
                // channels and virtual entertainment devices that are stored on the result at the
                // end.
                var virtualDevices = await CreateVirtualEntertainmentDevices(config, Gateway);
                var virtualDevicesSmartHomeDevices = virtualDevices.SmartHomeDevices;
                var entertainmentDeviceTvChannels = virtualDevices.EntertainmentDeviceTvChannels;
                alexaCompatibleDevices.AddRange(virtualDevicesSmartHomeDevices);

                int createdGroupLights = 0;

                if (lightsGroupConfig != null)
                {
                    Logger.LogInformation("Repository is creating Virtual Group Devices for Lights. Devicelist follows");
                    // The group builder receives the full list so far, including program, sysvar,
                    // doorbell and virtual devices. Lights get only turnOn and turnOff, with
                    // boosting disabled and empty boosting texts.
                    var list = CreateRoomFunctionDevices(alexaCompatibleDevices, lightsGroupConfig.Trade, lightsGroupConfig.DescriptionPattern, VirtualGroupTypeEnum.Lights, "Virtual roomlight device",
                        new List<string>() { "turnOn", "turnOff" }, lightsGroupConfig.SpecialRoomsOnlyPattern, false, "", "", "").ToList();

                    if (list.Any())
                    {
                        list.LogDevices(Logger);
                        alexaCompatibleDevices.AddRange(list);
                        createdGroupLights += list.Count;
                    }

                    Logger.LogInformation("Repository has created {LightsGroupDevicesCreated} Virtual Group Devices for Lights", createdGroupLights);
                }
                else
                {
                    Logger.LogInformation("Repository is not creating Virtual Group Devices for Lights ==> Not configured");
                }

                int createdGroupHeater = 0;

                if (heaterGroupConfig != null)
                {
                    Logger.LogInformation("Repository is creating Virtual Group Devices for Heater. Devicelist follows");
                    // Heater groups get temperature actions and the boosting settings. Because
                    // lights groups were already appended, the list passed here also contains
                    // them.
                    var list = CreateRoomFunctionDevices(alexaCompatibleDevices, heaterGroupConfig.Trade, heaterGroupConfig.DescriptionPattern, VirtualGroupTypeEnum.Heater, "Virtual heater device",
                        new List<string>() { "turnOn", "turnOff", "setTargetTemperature", "incrementTargetTemperature", "decrementTargetTemperature" }, heaterGroupConfig.SpecialRoomsOnlyPattern,
                        config.HeaterConfiguration.AddBoostingForHeaters, config.HeaterConfiguration.BoostingUtterance, config.HeaterConfiguration.BoostingDescriptionPattern,
                        config.HeaterConfiguration.BoostingUtterancePattern).ToList();

                    if (list.Any())
                    {
                        list.LogDevices(Logger);
                        alexaCompatibleDevices.AddRange(list);
                        createdGroupHeater += list.Count;
                    }

                    Logger.LogInformation("Repository has created {HeaterGroupDevicesCreated} Virtual Group Devices for Heater", createdGroupHeater);
                }
                else
                {
                    Logger.LogInformation("Repository is not creating Virtual Group Devices for Heater ==> Not configured");
                }

                int createdGroupLouvres = 0;

                if (louvresGroupConfig != null)
                {
                    Logger.LogInformation("Repository is creating Virtual Group Devices for Louvres. Devicelist follows");
                    // Louvre groups get percentage, range, mode and toggle actions, with boosting
                    // disabled. The list passed in already holds any lights and heater groups.
                    var list = CreateRoomFunctionDevices(alexaCompatibleDevices, louvresGroupConfig.Trade, louvresGroupConfig.DescriptionPattern, VirtualGroupTypeEnum.Louvres, "Virtual louvre device",
                        new List<string>() { "turnOn", "turnOff", "setPercentage", "incrementPercentage", "decrementPercentage", "setRange", "incrementRange", "decrementRange", "setMode", "toggle" }, louvresGroupConfig.SpecialRoomsOnlyPattern, false, "", "", "").ToList();

                    if (list.Any())
                    {
                        list.LogDevices(Logger);
                        alexaCompatibleDevices.AddRange(list);
                        createdGroupLouvres += list.Count;
                    }

                    Logger.LogInformation("Repository has created {LouvresGroupDevicesCreated} Virtual Group Devices for Louvres", createdGroupLouvres);
                }
                else
                {
                    Logger.LogInformation("Repository is not creating Virtual Group Devices for Louvres ==> Not configured");
                }

                // The total includes every category appended above, not only the counters that
                // were logged.
                Logger.LogInformation("Repository has now {Count} total devices", alexaCompatibleDevices.Count);
                result.SmartHomeDevices = alexaCompatibleDevices;
                result.EntertainmentDeviceTvChannels = entertainmentDeviceTvChannels;
                result.VirtualEntertainmentDevices = virtualDevices.VirtualEntertainmentDevices;

                return result;
            }
            catch (Exception e)
            {
                // The exception is logged with event id 1 and the partially built result is
                // returned instead of rethrowing.
                Logger.LogError(new EventId(1), e, "Could not get alexa compatible devices");
                return result;
            }
        }
        /// <summary>
        /// With operatableOnly false, devices whose property info cannot operate are included too.
        /// An empty channelAddress means all valid channels; otherwise only channels whose address
        /// matches, ignoring case, are kept. Devices without DevicePropertyInfo are always skipped.
        /// </summary>
        public IEnumerable<Channel> GetHomematicChannels(bool operatableOnly = true, bool applyUserFilters = true, string channelAddress = "")
        {
            var list = new List<Channel>();

            var operatableDevices = OperateableDevices(applyUserFilters).ToList();
            foreach (var operatableObject in operatableDevices)
            {
                var deviceAttribute = operatableObject.DevicePropertyInfo;
                if (deviceAttribute != null)
                {
                    if (deviceAttribute.CanOperate || !operatableOnly)
                    {
                        var attribute = deviceAttribute.PropertyAttribute;

                        // Removed channels are excluded in both branches. Only the address filter
                        // differs.
                        var operatableChannels = string.IsNullOrEmpty(channelAddress)
                            ? attribute.GetValidChannels(operatableObject.Channels, ClientConfiguration).Where(vc => !vc.RemovedChannel)
                            : attribute.GetValidChannels(operatableObject.Channels, ClientConfiguration).Where(vc => !vc.RemovedChannel && vc.Address.Equals(channelAddress, StringComparison.OrdinalIgnoreCase));

                        foreach (var operatableChannel in operatableChannels)
                        {
                            var opChannelDeviceAttr = operatableChannel.Device.DevicePropertyInfo;
                            // The attribute is replaced by the one on the channel's own device, so
                            // the checks below use that device's attribute rather than the outer
                            // one.
                            attribute = opChannelDeviceAttr.PropertyAttribute;

                            // Exclusion applies only when user filters are on, the attribute's
                            // exact type is RemoteControlAttribute (not a subclass), and the
                            // exclude list is non-empty. The channel is skipped if any of its
                            // rooms is in that list, ignoring case.
                            if (applyUserFilters && attribute.GetType() == typeof(RemoteControlAttribute) && ClientConfiguration.RemoteControlConfig.ExcludeRooms != null && ClientConfiguration.RemoteControlConfig.ExcludeRooms.Any())
                            {
                                var any = operatableChannel.Rooms.Any(operatableChannelRoom => ClientConfiguration.RemoteControlConfig.ExcludeRooms.Contains(operatableChannelRoom, StringComparison.OrdinalIgnoreCase));
                                if (any)
                                {
                                    continue;
                                }
                            }

                            bool roomThermostate = attribute.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate;
                            var roomThermostateHandling = ClientConfiguration.RoomThermostateHandling;
                            var useMode = roomThermostateHandling.RoomThermostateUsage;

                            // Channels that are not room thermostats are always kept. A room
                            // thermostat channel is kept only when filters are off or the
                            // configured usage is Use. For example, with filters on and a usage
                            // other than Use, it is dropped.
                            if (!applyUserFilters || !roomThermostate || useMode == RoomThermostateUsageEnum.Use)
                            {
                                list.Add(operatableChannel);
                            }
                        }
                    }
                }
            }

            // A new list is returned each call, and it is empty when no channel passes the
            // filters.
            return list;
        }
    }
}
