/*
 * Brings Homematic room, function and device data into line with the client configuration, and
 * builds Alexa smart home device descriptors for doorbell events, Homematic programs and a virtual
 * light. The cleanup methods rename entries of Roomlist and Functionlist in place using the
 * configured default names. When a required input is missing they set IsValidConfiguration to
 * false and leave the entries untouched. The device factories resolve a fresh AlexaSmartHomeDevice
 * from ServiceProvider, fill it from ClientConfiguration, ProgramList or fixed values, and log it
 * through Logger. A separate helper reads channel groups from a JSON stream and flattens them into
 * per-device TV channel records.
 */
using GaldaRel.Controllers;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.Smarthome.Entertainment.Kodi;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using InternalCapability = DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaInterfaceCapabilityName;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository : IDeviceRepository
    {
        #region KO

        /// <summary>
        /// Needs ClientConfiguration.SystemRoomNames and Roomlist.Rooms; any missing link marks the
        /// configuration invalid and renames nothing. This method only ever sets
        /// IsValidConfiguration to false, never back to true.
        /// </summary>
        private void CleanupRoomNames()
        {
            if (ClientConfiguration == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (ClientConfiguration?.SystemRoomNames == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (Roomlist == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (Roomlist.Rooms == null)
            {
                IsValidConfiguration = false;
                return;
            }

            // Each room gets at most one rename. An exact case-insensitive match wins over a
            // placeholder match, and for each of the two passes the first configured entry that
            // matches is used. Rooms that match neither pass keep their current name.
            foreach (var roomListEntry in Roomlist.Rooms)
            {
                var matchingRoomName = ClientConfiguration.SystemRoomNames.FirstOrDefault(srn => srn.SystemRoom.Equals(roomListEntry.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingRoomName != null)
                {
                    roomListEntry.Name = matchingRoomName.DefaultName;
                    continue;
                }

                // Second pass: strips "${" and "}" from the configured system name before
                // comparing. A configured "${kitchen}" therefore matches a room currently named
                // "Kitchen" (the comparison ignores case), and the room is renamed to that entry's
                // DefaultName.
                var matchingSystemRoomName = ClientConfiguration.SystemRoomNames.Select(rn => new { SystemRoom = rn.SystemRoom.Replace("${", "").Replace("}", ""), rn.DefaultName }).FirstOrDefault(srn => srn.SystemRoom.Equals(roomListEntry.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingSystemRoomName != null)
                {
                    roomListEntry.Name = matchingSystemRoomName.DefaultName;
                    continue;
                }
            }
        }

        /// <summary>
        /// Works the same way as CleanupRoomNames, but applies
        /// ClientConfiguration.SystemFunctionNames to Functionlist.Functions. A missing
        /// configuration or list sets IsValidConfiguration to false and returns before any function
        /// is renamed.
        /// </summary>
        private void CleanupTradeNames()
        {
            if (ClientConfiguration == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (ClientConfiguration?.SystemFunctionNames == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (Functionlist == null)
            {
                IsValidConfiguration = false;
                return;
            }

            if (Functionlist.Functions == null)
            {
                IsValidConfiguration = false;
                return;
            }


            foreach (var functionListEntry in Functionlist.Functions)
            {
                var matchingSystemFunctionName = ClientConfiguration.SystemFunctionNames.FirstOrDefault(srn => srn.SystemFunction.Equals(functionListEntry.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingSystemFunctionName != null)
                {
                    functionListEntry.Name = matchingSystemFunctionName.DefaultName;
                    continue;
                }

                // Placeholder fallback: "${name}" in the configuration is compared as "name", so a
                // function currently named "name" takes the entry's DefaultName.
                var matchingSystemFunctionNameWithPlaceholder = ClientConfiguration.SystemFunctionNames.Select(rn => new { SystemFunction = rn.SystemFunction.Replace("${", "").Replace("}", ""), rn.DefaultName }).FirstOrDefault(srn => srn.SystemFunction.Equals(functionListEntry.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingSystemFunctionNameWithPlaceholder != null)
                {
                    functionListEntry.Name = matchingSystemFunctionNameWithPlaceholder.DefaultName;
                    continue;
                }
            }
        }

        /// <summary>
        /// Merges the two device lists by address. The RPC list keeps its structure, and only its
        /// IseId, Name and channel Type values are overwritten from the JSON list. The RPC instance
        /// is changed in place and returned, so the caller gets the same object back, not a copy.
        /// </summary>
        private static DeviceList UpdateDeviceListFromRpc(DeviceList rpcDeviceList, DeviceList jsonDeviceList, ILogger logger)
        {
            foreach (var devicelistDevice in rpcDeviceList.Devices)
            {
                var jsonDLDform = jsonDeviceList.Devices.FirstOrDefault(dld => dld.Address.Equals(devicelistDevice.Address));

                // An RPC device with no JSON counterpart is left unchanged, including all of its
                // channels, and only a warning is logged.
                if (jsonDLDform == null)
                {
                    logger.LogWarning("[UpdateDeviceListFromRpc] Cannot update device. Unable to find device [{DevicelistDeviceAddress}]. Not found in JsonDeviceList", devicelistDevice.Address);
                    continue;
                }

                // Only IseId and Name are taken from the JSON device at device level. Channel data
                // is merged separately below, one channel at a time.
                devicelistDevice.IseId = jsonDLDform.IseId;
                devicelistDevice.Name = jsonDLDform.Name;

                foreach (var devicelistDeviceChannel in devicelistDevice.Channels)
                {
                    var jsonChannel = jsonDLDform.Channels.FirstOrDefault(dlc => dlc.Address.Equals(devicelistDeviceChannel.Address));

                    // A channel without a JSON counterpart keeps its RPC values, and the warning
                    // names only the parent device, not the channel. The loop then carries on with
                    // that device's remaining channels.
                    if (jsonChannel == null)
                    {
                        logger.LogWarning("[UpdateDeviceListFromRpc] Cannot update device. Unable to find Channels for device [{DevicelistDeviceAddress}]", devicelistDevice.Address);
                        continue;
                    }

                    devicelistDeviceChannel.IseId = jsonChannel.IseId;
                    devicelistDeviceChannel.Name = jsonChannel.Name;
                    devicelistDeviceChannel.Type = jsonChannel.Type;

                    // Compare runs after IseId, Name and Type have already been copied, so any
                    // difference in those three fields is gone by the time it checks. The mismatch
                    // is only logged and never corrected.
                    if (!devicelistDeviceChannel.Compare(jsonChannel))
                    {
                        logger.LogWarning("[UpdateDeviceListFromRpc] DevicelistChannel properties differ from Json-Values for device [{DevicelistDeviceAddress}]", devicelistDevice.Address);
                    }
                }
            }

            return rpcDeviceList;
        }
        #endregion

        #region Event Source Devices

        /// <summary>
        /// Lazy iterator: nothing here runs, including the first log line, until the caller
        /// enumerates the result. The closing count is logged only when enumeration reaches the
        /// end, and not at all when one of the early yield breaks is taken.
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> CreateDoorbellEventSourceDevices()
        {
            Logger.LogInformation("Repository is creating doorbell event source devices. Devicelist follows");

            int counter = 0;
            // With no doorbell events configured, or an empty options dictionary, the sequence is
            // empty and no device is produced.
            if (!ClientConfiguration.HasDoorbellEvents(out ConcurrentDictionary<string, ConfigurationDoorbellEventsOption> doorbellEventsOptions))
                yield break;

            if (!doorbellEventsOptions.Any())
                yield break;

            foreach (var doorbellEventsOption in doorbellEventsOptions)
            {
                var doorbellEvent = doorbellEventsOption.Value;

                // The appliance categories are a one-element array holding the enum's default
                // value.
                var alexaSmartHomeDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>().ForDeviceType(AlexaSmartHomeDeviceTypeEnum.DoorbellEventSourceDevice)
                    .WithDisplayCategories(AlexaSmartHomeDeviceDisplayCategory.Doorbell)
                    .WithApplianceCategories(new AlexaSmartHomeApplianceCategory[1]);
                // The appliance id is built from the DoorbellId, so two options with the same
                // DoorbellId produce devices with the same id.
                alexaSmartHomeDevice.ApplianceId = $"HCDESD_{doorbellEvent.DoorbellId}";
                alexaSmartHomeDevice.IsDoorbellEventSource = true;
                alexaSmartHomeDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                alexaSmartHomeDevice.ModelName = "HMGW: VD_DOORBELLEVENTSOURCE_DEVICES";
                alexaSmartHomeDevice.Version = ClientConfiguration.AlexaDeviceVersion;
                // A null DoorbellName gives an empty friendly name, and the interpolated
                // description then ends after "Türklingel: ".
                alexaSmartHomeDevice.FriendlyName = doorbellEvent.DoorbellName ?? "";
                alexaSmartHomeDevice.FriendlyDescription = $"Türklingel: {doorbellEvent.DoorbellName}";
                alexaSmartHomeDevice.IsReachable = true;
                alexaSmartHomeDevice.Actions = new string[] { "turnOn" };
                alexaSmartHomeDevice.FixedCapabilities = CapabilityFactory.DefaultCapabilities().Include(
                    CapabilityFactory.Capability(AlexaSmartHomeInterface.DoorbellEventSource, null, true, false)
                );
                alexaSmartHomeDevice.LogDevice(Logger);

                counter++;
                yield return alexaSmartHomeDevice;
            }

            Logger.LogInformation("Repository has created {Counter} doorbell event source devices", counter);
        }
        #endregion

        #region Program Devices

        /// <summary>
        /// Also a lazy iterator. It yields one device for each configured program whose
        /// HomematicName matches a program in ProgramList.HomematicPrograms, comparing names
        /// case-insensitively. The order of ClientConfiguration.ConfigurationPrograms is preserved.
        /// </summary>
        private IEnumerable<AlexaSmartHomeDevice> CreateProgramDevices()
        {
            Logger.LogInformation("Repository is creating program devices. Devicelist follows");

            int counter = 0;
            foreach (var homematicProgram in ClientConfiguration.ConfigurationPrograms)
            {
                var programList = ProgramList.HomematicPrograms.FirstOrDefault(hp => hp.Name.Equals(homematicProgram.HomematicName, StringComparison.OrdinalIgnoreCase));

                // Configured programs with no matching Homematic program are skipped without any
                // log message, and they are not included in the final count.
                if (programList == null)
                    continue;

                // A null Scopes list is treated as empty, so the device always gets a non-null
                // scope set. ToHashSet below also drops duplicate scope names.
                var programScopes = homematicProgram.Scopes ?? new List<string>();

                var alexaSmartHomeDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>().ForDeviceType(AlexaSmartHomeDeviceTypeEnum.ProgramDevice)
                    .WithDisplayCategories(new AlexaSmartHomeDeviceDisplayCategory[1])
                    .WithApplianceCategories(new AlexaSmartHomeApplianceCategory[1]);
                // The program's Id appears twice: in the "HCPD_" appliance id and, converted to an
                // int, in ProgramId.
                alexaSmartHomeDevice.ApplianceId = "HCPD_" + programList.Id;
                alexaSmartHomeDevice.ProgramId = Convert.ToInt32(programList.Id);
                alexaSmartHomeDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                alexaSmartHomeDevice.ModelName = "HMGW: VG_PROGRAM_DEVICES";
                alexaSmartHomeDevice.Version = ClientConfiguration.AlexaDeviceVersion;
                // The friendly name is the cleaned AlexaName, or an empty string when AlexaName is
                // null. The description uses the raw, uncleaned AlexaName.
                alexaSmartHomeDevice.FriendlyName = homematicProgram.AlexaName?.CleanFriendlyName() ?? "";
                alexaSmartHomeDevice.FriendlyDescription = $"'Schalte {homematicProgram.AlexaName} ein' startet das Programm {homematicProgram.HomematicName}";
                alexaSmartHomeDevice.IsReachable = true;
                alexaSmartHomeDevice.Actions = new[] { "turnOn" };
                alexaSmartHomeDevice.Scopes = programScopes.ToHashSet();
                // Program devices expose only the default capabilities plus PowerController, which
                // matches the single "turnOn" action set above.
                alexaSmartHomeDevice.FixedCapabilities = CapabilityFactory.DefaultCapabilities().Include(
                    CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, AlexaInterfaceCapabilityName.Power));
                alexaSmartHomeDevice.LogDevice(Logger);
                counter++;
                yield return alexaSmartHomeDevice;
            }


            Logger.LogInformation("Repository has created {Counter} program devices", counter);
        }
        #endregion

        #region Entertainment devices

        /// <summary>
        /// Returns null in two cases: when there is no stream, and when reading or deserializing
        /// throws. The exception itself is discarded, so callers must treat null as "no channel
        /// data".
        /// </summary>
        private KodiGroupsAndChannels CreateKodiChannels(Stream? stream, Encoding encoding)
        {
            if (stream == null) return null;

            try
            {
                var serializer = new JsonSerializer();
                // The using declarations dispose the reader chain when the method exits. By
                // default, disposing a StreamReader also closes the stream that was passed in.
                using var reader = new StreamReader(stream, encoding);
                using var json = new JsonTextReader(reader);

                return serializer.Deserialize<KodiGroupsAndChannels>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lazy projection: each KodiChannelDetail becomes one record tagged with the given group
        /// and with the device's FriendlyName and IseId. The output keeps the order of the input
        /// channels.
        /// </summary>
        private IEnumerable<EntertainmentDeviceTvChannel> CreateEntertainmentDeviceTvChannels(VirtualEntertainmentDevice entertainmentDevice, int groupId, string groupName, List<KodiChannelDetail> channels)
        {

            return channels.Select(kodiChannelDetail => new EntertainmentDeviceTvChannel
            {
                GroupId = groupId,
                GroupName = groupName,
                ChannelId = kodiChannelDetail.Id,
                ChannelName = kodiChannelDetail.Name,
                ChannelLabel = kodiChannelDetail.Label,
                Devicename = entertainmentDevice.FriendlyName,
                DeviceIseId = entertainmentDevice.IseId,
            });
        }
        #endregion

        /// <summary>
        /// Builds a single, fixed virtual light device from a hard-coded id and name. It is wrapped
        /// in a result whose SmartHomeDevices list contains just that one device.
        /// </summary>
        private AlexaCompatibleDevicesResult CreateVirtualHueDevices()
        {
            var id = "00:17:88:01:04:3c:fb:ea-0b";
            var name = "Hue color lamp 1";
            // The appliance id is "HCVHD_" followed by the id as returned by CleanApplianceId.
            var alexaApplianceId = "HCVHD_" + id.CleanApplianceId();
            var alexaSmartHomeDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>().ForDeviceType(AlexaSmartHomeDeviceTypeEnum.VirtualHueDevice)
                .WithDisplayCategories(AlexaSmartHomeDeviceDisplayCategory.Light)
                .WithApplianceCategories(AlexaSmartHomeApplianceCategory.Light);
            alexaSmartHomeDevice.ApplianceId = alexaApplianceId;
            alexaSmartHomeDevice.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
            alexaSmartHomeDevice.ModelName = "HMGW: VIRTUAL_HUE_LIGHT_DEVICE";
            alexaSmartHomeDevice.Version = ClientConfiguration.AlexaDeviceVersion;
            alexaSmartHomeDevice.FriendlyName = name.CleanFriendlyName() ?? "";
            alexaSmartHomeDevice.FriendlyDescription = $"Virtuelles Hue Gerät (Licht) '{name}'";
            alexaSmartHomeDevice.IsReachable = true;
            alexaSmartHomeDevice.ExposeToAlexa = true;
            alexaSmartHomeDevice.IsControllableVariable = false;
            alexaSmartHomeDevice.SystemVariableIseId = 0;
            // The action list lines up with the capabilities below: power on and off, percentage
            // set, increment and decrement, color, and color temperature.
            alexaSmartHomeDevice.Actions = new[] { "turnOn", "turnOff", "setPercentage", "incrementPercentage", "decrementPercentage", "setColor", "setColorTemperature" };
            alexaSmartHomeDevice.FixedCapabilities = CapabilityFactory.DefaultCapabilities().Include(
                CapabilityFactory.Capability(AlexaSmartHomeInterface.BrightnessController, null, true, true, InternalCapability.Brightness),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ColorController, null, true, true, InternalCapability.Color),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.ColorTemperatureController, null, true, true, InternalCapability.ColorTemperature),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PercentageController, null, true, true, InternalCapability.Percentage),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, isEnabled: true, true, InternalCapability.Power),
                CapabilityFactory.Capability(AlexaSmartHomeInterface.EndpointHealth, null, true, true, InternalCapability.Connectivity)
            );

            var virtualHueDevices = new AlexaCompatibleDevicesResult() { SmartHomeDevices = new List<AlexaSmartHomeDevice>() { alexaSmartHomeDevice } };
            return virtualHueDevices;
        }
    }
}
