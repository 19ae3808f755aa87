/*
 * Turns the controller's room and function lists into virtual per-room Alexa devices, and sorts
 * the repository's devices into operable, hidden and unsupported sets. CreateRoomFunctionDevices
 * first collects the channel IDs of a named function. For each room holding any of them, it asks
 * each device for its operatable channels and builds a primary device, an optional boost device
 * and a secondary "_REV" device; each is dropped when an existing device already uses its friendly
 * name. The methods share the _channelsByIseId and _devicesByIseId lookups and
 * ClientConfiguration, which must be filled before they run. RemoveNormalThermostates then hides
 * ordinary thermostats in rooms that already have a room thermostat.
 */
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes;

using Microsoft.Extensions.DependencyInjection;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using DALDANEX.Homematic.ApiClient.Models.XmlApi;

using GaldaRel.Extensions;
using GaldaRel.Enums;
using GaldaRel.Controllers;

using FunctionList = DALDANEX.Homematic.ApiClient.Models.XmlApi.FunctionList;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Returns new devices only; existingDevices is read just to skip friendly names already
        /// taken. functionNameAndUtterance is used both as the exact function name to match and as
        /// the spoken prefix of the friendly names. When addBoosting is set,
        /// boostingUtterancePattern should contain the {deviceName} and {boostingUtterance}
        /// placeholders.
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> CreateRoomFunctionDevices( IReadOnlyCollection<AlexaSmartHomeDevice> existingDevices, string functionNameAndUtterance, string friendlyDescriptionFormat, VirtualGroupTypeEnum virtualGroupType, string virtualGroupModelname, List<string> requiredActions, string specialRoomPatternsOnly = "", bool addBoosting = false, string boostUtterance = "", string boostPattern = "", string boostingUtterancePattern = ""  )
        {
            List<AlexaSmartHomeDevice> roomFunctionsDevices = new List<AlexaSmartHomeDevice>();

            // The match is exact and case-sensitive, so a function named with different casing
            // yields no channels and no devices at all.
            var filteredFunctions = Functionlist.Functions.Where(fnc => fnc.Name.Equals(functionNameAndUtterance));
            List<string> channelIdList = new List<string>();
            foreach (var f in filteredFunctions)
            {
                // Several functions with the same name are merged; duplicate channel IDs do no
                // harm because the list is only used for Contains checks.
                channelIdList.AddRange(f.Channels.Select(ch => ch.IseId));
            }

            // Matches any character that is not an ASCII letter, a digit or a German umlaut or ß.
            // It is used with a space as replacement for friendly names and with an underscore as
            // replacement for appliance IDs.
            var regexItem = new Regex("[^a-zA-Z0-9äüößÄÖÜ]");
            // Scope rooms are skipped, so only real rooms get a virtual group device.
            var filteredRooms = Roomlist.Rooms.Where(ro => ro.IsScope == false);
            foreach (var room in filteredRooms)
            {
                // Drops parenthesised text and trims. For example "Bad (OG)" becomes "Bad". Only
                // the friendly name uses this cleaned form; the appliance IDs below use the full
                // room.Name.
                var noRoomScopeText = Regex.Replace(room.Name, @"\(.*?\)", string.Empty).Trim();
                var cleanRoomName = regexItem.Replace(noRoomScopeText, " ");
                // With a pattern such as "OG", only rooms whose cleaned name ends in it are
                // handled. An empty pattern accepts every room.
                if (string.IsNullOrEmpty(specialRoomPatternsOnly) || cleanRoomName.EndsWith(specialRoomPatternsOnly)) // consider special Room patterns for distinct logical rooms
                {
                    if (!string.IsNullOrEmpty(specialRoomPatternsOnly))
                    {
                        // remove special pattern suffix, e.g. OG for upstairs
                        cleanRoomName = cleanRoomName.Replace(specialRoomPatternsOnly, "");
                    }

                    // Keeps only the room's channels that belong to the requested function. Rooms
                    // without such channels get no devices.
                    var roomChannelsIdsList = room.Channels.Where(rc => channelIdList.Contains(rc.IseId)).ToList();
                    if (roomChannelsIdsList.Any())
                    {
                        List<OperatableChannel> operatableChannels = new List<OperatableChannel>();
                        List<OperatableChannel> boostingChannels = new List<OperatableChannel>();
                        foreach (var roomChannelId in roomChannelsIdsList)
                        {
                            // IseId is a string here, and Convert.ToInt32 throws if it is not
                            // numeric. Channels missing from the lookup are skipped silently.
                            if (_channelsByIseId.ContainsKey(Convert.ToInt32(roomChannelId.IseId)))
                            {
                                var channel = _channelsByIseId[Convert.ToInt32(roomChannelId.IseId)];
                                var device = channel.Device;

                                // Wall-switch devices never take part in room function groups.
                                if (device.DevicePropertyInfo.PropertyAttribute is SwitchControlAttribute) continue;

                                // Each flag tells the device whether the matching action was
                                // requested, compared case-insensitively. Channels the device
                                // marks as IgnoreChannel are left out.
                                var operatableChannelsPerRoom = device.OperatableChannels(roomChannelId.IseId,
                                    requiredActions.Contains("turnOn", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("turnOff", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("setTargetTemperature", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("incrementTargetTemperature", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("decrementTargetTemperature", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("setPercentage", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("incrementPercentage", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("decrementPercentage", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("setRange", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("incrementRange", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("decrementRange", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("setMode", StringComparison.OrdinalIgnoreCase),
                                    requiredActions.Contains("toggle", StringComparison.OrdinalIgnoreCase)
                                )
                                .Where(oc => !oc.IgnoreChannel).ToList();

                                operatableChannels.AddRange(operatableChannelsPerRoom);

                                if (addBoosting) // all TRV devices allow boosting functions as separate alexa devices
                                {
                                    // Builds one boost channel per operatable channel. Alexa's
                                    // turnOn action is mapped to the channel's boost datapoint, so
                                    // switching the boost device on writes to that datapoint.
                                    foreach (var oc in operatableChannelsPerRoom) 
                                    {
                                        var operationDeviceIseIdList = new Dictionary<OperationDatapointNameEnum, int>();
                                        // FirstOrDefault on the dictionary returns a default pair
                                        // when no boost datapoint exists. turnOn is then mapped to
                                        // datapoint ID 0.
                                        var boostDevicePoint = oc.OperationDatapointIseIds.FirstOrDefault(dp => dp.Key == OperationDatapointNameEnum.boost);
                                        operationDeviceIseIdList.Add(OperationDatapointNameEnum.turnOn, boostDevicePoint.Value);
                                        var boostChannel = new OperatableChannel {Device = oc.Device };
                                        boostChannel.Actions = new List<OperationDatapointNameEnum>{ OperationDatapointNameEnum.turnOn };
                                        boostChannel.OperationDatapointIseIds = operationDeviceIseIdList;
                                        boostChannel.ApplianceId = oc.ApplianceId?.CleanApplianceId() ?? "";
                                        boostChannel.ChannelIseId = oc.ChannelIseId;
                                        boostChannel.FriendlyDescription = oc.FriendlyDescription;
                                        boostChannel.FriendlyName = oc.FriendlyName;
                                        boostChannel.Rooms = oc.Rooms;
                                        boostChannel.Trades = oc.Trades;
                                        boostingChannels.Add(boostChannel);
                                    }
                                }
                            }
                        }

                        // primary function device like heating
                        var heatingDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                            .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.RealDevice)
                            .WithDisplayCategories(virtualGroupType.ToDisplayCategory().ToArray())
                            .WithApplianceCategories(virtualGroupType.ToApplianceCategory().ToArray());

                        // Spaces, parentheses and other odd characters in the name become
                        // underscores before upper-casing. For example "Wohnzimmer (EG)" gives
                        // "..._WOHNZIMMER__EG_". The primary, boost and secondary devices differ
                        // only by the "_BOOST" and "_REV" suffixes.
                        heatingDevice.ApplianceId =
                            regexItem.Replace(
                                    $"{virtualGroupType.ToFriendlyString()}_{room.Name.RemoveDiacritics()}", "_")
                                .ReplaceGermanUmlauts().ToUpper();

                        heatingDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                        heatingDevice.ModelName = $"HMGW: {virtualGroupModelname}";
                        heatingDevice.Version = ClientConfiguration.AlexaDeviceVersion;
                        heatingDevice.FriendlyName =
                            $"{functionNameAndUtterance} {cleanRoomName}"?.CleanFriendlyName() ?? "";
                        heatingDevice.FriendlyDescription =
                            friendlyDescriptionFormat.TryFormat(functionNameAndUtterance, cleanRoomName);
                        // The device starts out reachable; the adapter updates this dynamically
                        // later.
                        heatingDevice.IsReachable = true; /* so device isn't unreacheble at first because of power on delay, adapter will update dynamically */
                        heatingDevice.Actions = requiredActions.ToArray();
                        heatingDevice.OperatableChannels = operatableChannels;
                        // Gives the device the "#" scope, which the duplicate check below tests
                        // for.
                        heatingDevice.Scopes = new HashSet<string>{"#"};
                        heatingDevice.IsVirtualRoomGroupDevice = true;
                        heatingDevice.VirtualGroupType = virtualGroupType;
                        heatingDevice.VirtualGroupRoom = room.Name;

                        // Skips the device if an existing one has the same friendly name (ignoring
                        // case) and either has no scopes or also has the "#" scope. Existing
                        // devices with other scopes do not block it.
                        if (!existingDevices.Any(ed => ed.FriendlyName.Equals(heatingDevice.FriendlyName, StringComparison.OrdinalIgnoreCase) &&
                                (!ed.Scopes.Any() || ed.Scopes.Contains("#")))) roomFunctionsDevices.Add(heatingDevice);

                        // primary boosting device
                        if (addBoosting && boostingChannels.Any())
                        {
                            // Example: function "Heizung", pattern "{boostingUtterance}
                            // {deviceName}", boostUtterance "Boost" and room "Bad" give "Heizung
                            // Boost Bad".
                            var boostingFriendlyName = $"{functionNameAndUtterance} {boostingUtterancePattern.ReplaceCaseInsensitive("{deviceName}", cleanRoomName).ReplaceCaseInsensitive("{boostingUtterance}", boostUtterance)}";
                            // Then every occurrence of the function name is cut out and spaces are
                            // tidied. The example becomes "Boost Bad". The Replace merges one
                            // level of double spaces only.
                            boostingFriendlyName = boostingFriendlyName.ReplaceCaseInsensitive(functionNameAndUtterance, "").Replace("  ", " ").Trim();
                            heatingDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.RealDevice)
                                .WithDisplayCategories(virtualGroupType.ToDisplayCategory().ToArray())
                                .WithApplianceCategories(virtualGroupType.ToApplianceCategory().ToArray());

                            heatingDevice.ApplianceId =
                                regexItem.Replace($"{virtualGroupType.ToFriendlyString()}_{room.Name.RemoveDiacritics()}_BOOST", "_")
                                    .ReplaceGermanUmlauts().ToUpper();

                            heatingDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                            heatingDevice.ModelName = $"HMGW: {virtualGroupModelname}";
                            heatingDevice.Version = ClientConfiguration.AlexaDeviceVersion;
                            heatingDevice.FriendlyName = boostingFriendlyName?.CleanFriendlyName() ?? "";
                            heatingDevice.FriendlyDescription =
                                boostPattern.TryFormat(boostingFriendlyName);
                            heatingDevice.IsReachable =
                                true; /* so device isn't unreacheble at first because of power on delay, adapter will update dynamically */
                            // The boost device offers only turnOn, matching the single datapoint
                            // each boost channel maps.
                            heatingDevice.Actions =  new[]{"turnOn"};
                            heatingDevice.OperatableChannels = boostingChannels;
                            heatingDevice.Scopes = new HashSet<string> { "#" };
                            heatingDevice.IsVirtualRoomGroupDevice = true;
                            heatingDevice.IsHeaterBoostDevice = true;
                            heatingDevice.VirtualGroupType = virtualGroupType;
                            heatingDevice.VirtualGroupRoom = room.Name;

                            if (!existingDevices.Any(ed =>
                                    ed.FriendlyName.Equals(heatingDevice.FriendlyName, StringComparison.OrdinalIgnoreCase) &&
                                    (!ed.Scopes.Any() || ed.Scopes.Contains("#"))))
                                roomFunctionsDevices.Add(heatingDevice);
                        }

                        // secondary function device like cooling
                        heatingDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                            .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.RealDevice)
                            .WithDisplayCategories(virtualGroupType.ToDisplayCategory().ToArray())
                            .WithApplianceCategories(virtualGroupType.ToApplianceCategory().ToArray());

                        // This device reuses the same heatingDevice variable. The duplicate-check
                        // lambdas run immediately, so each check sees the device just built.
                        heatingDevice.ApplianceId =
                            regexItem.Replace(
                                    $"{virtualGroupType.ToFriendlyString()}_{room.Name.RemoveDiacritics()}" + "_REV",
                                    "_").ReplaceGermanUmlauts().ToUpper();

                        heatingDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                        heatingDevice.ModelName = $"HMGW: {virtualGroupModelname}";
                        heatingDevice.Version = ClientConfiguration.AlexaDeviceVersion;
                        // The word order is swapped, so the cleaned room name comes first. This
                        // gives a second spoken name for the same group.
                        heatingDevice.FriendlyName =
                            $"{cleanRoomName} {functionNameAndUtterance}" // for secondary devices utterance first, e.g. "Kuehlung Wohnzimmer" => "Wohnzimmer Kuehlung"
                                .CleanFriendlyName() ?? "";
                        heatingDevice.FriendlyDescription =
                            friendlyDescriptionFormat.TryFormat(functionNameAndUtterance, cleanRoomName);
                        heatingDevice.IsReachable = true; /* so device isn't unreacheble at first because of power on delay, adapter will update dynamically */
                        heatingDevice.Actions = requiredActions.ToArray();
                        // The same operatableChannels list instance is shared with the primary
                        // device, so changing one device's list also changes the other's.
                        heatingDevice.OperatableChannels = operatableChannels;
                        heatingDevice.Scopes = new HashSet<string> { "#" };
                        heatingDevice.IsVirtualRoomGroupDevice = true;
                        heatingDevice.VirtualGroupType = virtualGroupType;
                        heatingDevice.VirtualGroupRoom = room.Name;

                        if (!existingDevices.Any(ed => ed.FriendlyName.Equals(heatingDevice.FriendlyName, StringComparison.OrdinalIgnoreCase) &&
                                                       (!ed.Scopes.Any() || ed.Scopes.Contains("#")))) roomFunctionsDevices.Add(heatingDevice);
                    }
                }
            }

            // One room can add up to three devices: primary, boost and secondary. Rooms whose
            // names are already taken add fewer.
            return roomFunctionsDevices;
        }

        /// <summary>
        /// Keeps devices that can be operated or queried. With applyUserFilters, remote controls
        /// and wall switches are included only when their config flags allow it, and all other
        /// attribute types always pass. Because &amp;&amp; binds tighter than ||, each line is its
        /// own alternative. The type check is exact, so subclasses of these attributes count as
        /// other types.
        /// </summary>
        private IEnumerable<Device> OperateableDevices(bool applyUserFilters = true) => 
            from kvp in _devicesByIseId
            where kvp.Value.DevicePropertyInfo.CanOperate ||
                  kvp.Value.DevicePropertyInfo.CanQueryValue
            where
                !applyUserFilters 
                || kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(RemoteControlAttribute) && ClientConfiguration.RemoteControlConfig.IncludeDevices 
                || kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(SwitchControlAttribute) && ClientConfiguration.IncludeWallswitches 
                || kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() != typeof(RemoteControlAttribute) 
                && kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() != typeof(SwitchControlAttribute)
            select kvp.Value;

        /// <summary>
        /// Returns the operable or queryable remote controls and wall switches that the config
        /// leaves out. With filters on, these are exactly the devices OperateableDevices rejects.
        /// </summary>
        private IEnumerable<Device> HiddenDevices() =>
            from kvp in _devicesByIseId
            where kvp.Value.DevicePropertyInfo.CanOperate ||
                  kvp.Value.DevicePropertyInfo.CanQueryValue
            where
                kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(RemoteControlAttribute) 
                && !ClientConfiguration.RemoteControlConfig.IncludeDevices 
                ||
                kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(SwitchControlAttribute) 
                && !ClientConfiguration.IncludeWallswitches
            select kvp.Value;

        /// <summary>
        /// Lists devices whose attribute is exactly IgnoreAttribute, whether or not they can be
        /// operated.
        /// </summary>
        private IEnumerable<Device> UnsupportedDevices() =>
            from kvp in _devicesByIseId
            where kvp.Value.DevicePropertyInfo.PropertyAttribute.GetType() == typeof(IgnoreAttribute)
            select kvp.Value;

        /// <summary>
        /// Nothing is removed from destinationList. Ordinary thermostats that share a room with a
        /// room thermostat are only flagged, so a room thermostat alone controls that room.
        /// </summary>
        private void RemoveNormalThermostates(List<AlexaSmartHomeDevice> destinationList )
        {
            var rtShdList = destinationList.Where(shd => shd.ThermostateDeviceType == ThermostateDeviceTypeEnum.RoomThermostate);
            foreach (var rt in rtShdList)
            {
                foreach (var room in rt.Rooms)
                {
                    // Room names are compared ignoring case. Virtual heater group devices are kept
                    // exposed even in such rooms.
                    var nonRtShdListWithSameRoom = destinationList.Where(nt => nt.ThermostateDeviceType == ThermostateDeviceTypeEnum.NormalThermostate)
                        .Where(nt => nt.Rooms.Contains(room, StringComparison.OrdinalIgnoreCase))
                        .Where(nt => !nt.IsVirtualHeaterGroupDevice)
                        .ToList();
                    foreach (var ntrt in nonRtShdListWithSameRoom)
                    {
                        ntrt.ExposeToAlexa = false; // false => don't transfer to alexa
                        // A DeviceIseId of 0 means there is no backing device to look up. Marking
                        // every channel of a found device twice has no further effect.
                        if (ntrt.DeviceIseId != 0 && _devicesByIseId.TryGetValue(ntrt.DeviceIseId, out var device))
                        {
                            device.Channels.ForEach(c => c.RemovedChannel = true); // true => don't transfer to controller / don't interfer with rt radiator controll
                        }
                    }
                }
            }
        }
    }
}
