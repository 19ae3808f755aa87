/*
 * Builds what a CCU gateway offers to Alexa: matching button channels, virtual entertainment
 * devices with TV channel lists, special-room virtual devices and scenes, and Alexa scheme device
 * descriptions. GetAlexaCompatibleDevices fills one AlexaCompatibleDevicesResult in a fixed order.
 * The special-room stage edits a local device dictionary and the result's scene list, and builds
 * two interface maps that are passed to every BuildAlexaSchemeDevice call. A null configuration,
 * or one without special rooms, skips that stage. Missing TV channel data or an unresolvable
 * special-room parent aborts the whole call with an exception.
 */
using GaldaRel.Enums;
using GaldaRel.Exceptions;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Api.CcuGateway.CuxDeamon.ApiCcu;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.HConnectCloud;
using GaldaRel.Models.Smarthome.Entertainment;
using GaldaRel.Models.Smarthome.Entertainment.Definitions;
using GaldaRel.Models.Smarthome.Entertainment.Kodi;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using GaldaRel.Services;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Property;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using DALDANEX.Security.Cryptography.ExtensionMethods;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// The gateway supplies the channels and Kodi data. The configuration may be null and only
        /// drives the special-room stage, so the device building at the end always runs.
        /// </summary>
        public async Task<AlexaCompatibleDevicesResult> GetAlexaCompatibleDevices(ICcuGateway gateway, HConnectClientConfiguration configuration)
        {
            var alexaCompatibleDevices = new AlexaCompatibleDevicesResult();
            // Keyed by special-room gateway channel keys. The deactivate and activate passes add
            // and remove entries here, and every value left at the end becomes an Alexa scheme
            // device.
            var alexaSmartHomeDevices = new Dictionary<string, AlexaSmartHomeDevice>();
            // Maps "parent device name, room, channel interface" (newline separated) to the
            // interface names of the special rooms that control that channel.
            var effectiveControlledChannelIFaceList = new Dictionary<string, List<string>>();
            // Maps "parent device name, room" (newline separated) to the capabilities the special
            // rooms list as not controlled.
            var effectiveNonControlledProperties = new Dictionary<string, List<Capability>>();

            // lets determine all virtual interfaces
            const string supportedInterface = "HmIP-RCV-50";
            // A channel qualifies when its device label matches case-insensitively and at least
            // one datapoint value is a short press or a long-press release.
            var switches = gateway.Channels.Values.
                Where(c => c.DeviceData.DeviceLabel.Equals(supportedInterface, StringComparison.OrdinalIgnoreCase) &&
                    c.Datapoints.Values.Any(d => d.Value.Equals("PRESS_SHORT", StringComparison.OrdinalIgnoreCase) || d.Value.Equals("PRESS_LONG_RELEASE", StringComparison.OrdinalIgnoreCase))).ToList();
            // When no channel qualifies, AlexaControllableButtonDevices keeps whatever value the
            // result was created with.
            if (switches.Any())
                alexaCompatibleDevices.AlexaControllableButtonDevices = DetermineDevices(switches, gateway, configuration);

            var virtualEntertainmentDevices= await LoadVirtualEntertainmentDevices();
            foreach (var virtualEntertainmentDevice in virtualEntertainmentDevices)
            {
                // Each device's CCU channel id picks the Kodi data set to load.
                var groupsAndChannels = await gateway.GetKodiGroupsAndChannels(CCUCurl.KODI_TV_CHANNELS_REQUEST_FORMAT, virtualEntertainmentDevice.Channels.CcuChannelId);
                // One failed load aborts the whole call, so no partial device list is returned.
                if (groupsAndChannels == null)
                    throw new Exception($"virtual entertainment device TV channels data could not be loaded!");

                // Group id 1 is excluded, so its channels never reach the device.
                var groupContent = groupsAndChannels.GroupsContent.KodiChannels.Select(c => c.GroupContent).Where(c=>c.GroupId!=1);
                // Each group's name is looked up with First, which throws if the group list has no
                // entry with that id. The channels of all remaining groups are flattened into one
                // list.
                virtualEntertainmentDevice.Channels.EntertainmentDeviceTvChannels = groupContent.SelectMany(c =>
                     CreateEntertainmentDeviceTvChannels(virtualEntertainmentDevice, c.GroupId,
                    groupsAndChannels.Groups.KodiChannelGroups.ChannelGroups.First(cg => cg.ChannelGroupId == c.GroupId).Name, c.Channels.Channel))
                    .ToList();

            }
            // Cast throws if any loaded element is not a VirtualEntertainmentDevice.
            alexaCompatibleDevices.VirtualEntertainmentDevices.AddRange(virtualEntertainmentDevices. Cast<VirtualEntertainmentDevice>());

            // ========================================= lets modify the found capability interfaces based on the special room configuration =================================================

            if (configuration != null && configuration.SpecialRoomDeviceConfigurations.Any())
            {

                // =================== lets deactivate all special rooms of channels =====================

                var specialRoomsToDeactivate = configuration.SpecialRoomDeviceConfigurations.Where(r => r.IsActivated == false).ToList();
                if (specialRoomsToDeactivate.Any())
                {
                    foreach (var specialRoom in specialRoomsToDeactivate)
                    {
                        // Removing an absent key does nothing, so deactivating a room that was
                        // never added is harmless.
                        var roomChannelKey = specialRoom.GetSpecialRoomGatewayChannelKey();
                        if (alexaSmartHomeDevices.ContainsKey(roomChannelKey))
                            alexaSmartHomeDevices.Remove(roomChannelKey);
                    }
                }

                // =================== lets activate all parent devices and channels of special room channels =====================

                var specialRoomsToActivate = configuration.SpecialRoomDeviceConfigurations.Where(r => r.IsActivated).ToList();
                if (specialRoomsToActivate.Any())
                {
                    // This snapshot is taken once, before the loop, so scenes added while the loop
                    // runs are never searched in step 2.
                    var controllableScenes = alexaCompatibleDevices.AlexaControllableScenes.Where(d => d.Channel.DeviceData != null && d.Channel.DeviceData.DeviceLabel.Equals("BidCo-RF-Scene", StringComparison.OrdinalIgnoreCase)).ToList();
                    foreach (var specialRoom in specialRoomsToActivate)
                    {
                        // 1. lets see, if it is already in there

                        var roomChannelKey = specialRoom.GetSpecialRoomGatewayChannelKey();
                        // This skip also keeps the Add in step 3 from throwing on a duplicate key.
                        if (alexaSmartHomeDevices.ContainsKey(roomChannelKey))
                            continue;

                        var parentDeviceKey = specialRoom.GetSpecialRoomGatewayParentDeviceKey();
                        var parentChannelKey = specialRoom.GetSpecialRoomGatewayParentChannelKey();

                        // 2. lets see, if it is another alexa device with the same parent channel
                        var parentChannelScenes = controllableScenes.Where(c =>
                             c.Channel.DeviceData.DeviceName == specialRoom.ParentDeviceName &&
                             c.Channel.ChannelName == specialRoom.ParentChannelName).ToList();
                        // Step 2 adds one virtual scene for every matching scene, while step 4
                        // adds only the first match.
                        if (parentChannelScenes.Any())
                        {
                            foreach (var scene in parentChannelScenes)
                                alexaCompatibleDevices.AlexaControllableScenes.Add(CreateVirtualAlexaSceneDeviceBasedOnChannel(scene.Channel, parentDeviceKey, specialRoom));
                            continue;
                        }


                        // 3. lets see, if we already found the parent device and parent channel
                        if (alexaSmartHomeDevices.ContainsKey(parentChannelKey))
                        {
                            var parentDevice = alexaSmartHomeDevices[parentChannelKey];
                            // The virtual channel copies the parent's channel under the special
                            // room's name, and the new device keeps a reference to its parent
                            // device.
                            var specialRoomChannel = CreateVirtualChannelBasedOnParentChannel(parentDevice.Channel, specialRoom.Name);
                            alexaSmartHomeDevices.Add(roomChannelKey, new VirtualAlexaSmartHomeDevice(specialRoomChannel, parentDevice));
                            continue;
                        }

                        // 4. lets see, if the parent channel is a scene, which shall be given to alexa
                        var parentChannelScene = alexaCompatibleDevices.AlexaControllableScenes.FirstOrDefault(c =>
                             c.Channel.DeviceData.DeviceName == specialRoom.ParentDeviceName &&
                             c.Channel.ChannelName == specialRoom.ParentChannelName);

                        // Unlike step 2, this search covers the live scene list of any device
                        // label, including virtual scenes added for earlier special rooms.
                        if (parentChannelScene != null)
                        {

                            alexaCompatibleDevices.AlexaControllableScenes.Add(CreateVirtualAlexaSceneDeviceBasedOnChannel(parentChannelScene.Channel, parentDeviceKey, specialRoom));
                            continue;
                        }


                        // When no step matches, the exception ends the whole call, and nothing
                        // collected so far is returned.
                        throw new NotImplementedException($"At this stage, it is not possible, to retrieve the parent channel from the gateway...");
                    }
                }


                // =================== lets modify the control interfaces of controlled channels =====================

                var roomWithDifferentControlledChannelIFaceList = configuration.SpecialRoomDeviceConfigurations.Where(r => r.IsActivated && r.ControlledChannelIFaceList != null).ToList();
                if (roomWithDifferentControlledChannelIFaceList.Any())
                {

                    foreach (var specialRoom in roomWithDifferentControlledChannelIFaceList)
                    {
                        foreach (var channelIFace in specialRoom.ControlledChannelIFaceList)
                        {
                            // For example, parent "Lamp", room "Kitchen" and interface "Power"
                            // give "Lamp\nKitchen\nPower", using the platform's newline. Rooms
                            // that share parent, room and interface merge into one entry.
                            var key = $"{specialRoom.ParentDeviceName}{Environment.NewLine}{specialRoom.Room}{Environment.NewLine}{channelIFace}";

                            if (!effectiveControlledChannelIFaceList.ContainsKey(key))
                                effectiveControlledChannelIFaceList.Add(key, new());

                            // The case-insensitive check keeps each interface name only once per
                            // key.
                            if (!effectiveControlledChannelIFaceList[key].Contains(specialRoom.IFace, StringComparer.OrdinalIgnoreCase))
                                effectiveControlledChannelIFaceList[key].Add(specialRoom.IFace);
                        }
                    }
                }

                // =================== lets modify the non control interfaces (controlled!) of channels =====================

                var roomWithDifferentNonControlledCapabilities = configuration.SpecialRoomDeviceConfigurations.Where(r => r.IsActivated && r.NonControlledCapabilities != null).ToList();
                if (roomWithDifferentNonControlledCapabilities.Any())
                {

                    foreach (var specialRoom in roomWithDifferentNonControlledCapabilities)
                    {
                        foreach (var capability in specialRoom.NonControlledCapabilities)
                        {
                            // The key leaves out the interface, so all capabilities of rooms with
                            // the same parent device and room collect under one key.
                            var key = $"{specialRoom.ParentDeviceName}{Environment.NewLine}{specialRoom.Room}";

                            if (!effectiveNonControlledProperties.ContainsKey(key))
                                effectiveNonControlledProperties.Add(key, new());
                            // Capabilities are appended without a duplicate check, so a capability
                            // listed twice appears twice.
                            effectiveNonControlledProperties[key].Add(capability);
                        }
                    }
                }
            }

            // ================================================= Build ALexa Scheme Smart Home Devices ====================================================

            var alexaControllableDevices = alexaSmartHomeDevices.Values.
                Where(d => d is VirtualEntertainmentDevice).Cast<VirtualEntertainmentDevice>().
                Select(d => d.BuildAlexaSchemeDevice(effectiveControlledChannelIFaceList, effectiveNonControlledProperties)).
                ToList();

            // Entertainment devices come first, then every other non-null device. The type test
            // also drops null values from the dictionary.
            alexaControllableDevices.AddRange(
            alexaSmartHomeDevices.Values.
                Where(d => d is AlexaSmartHomeDevice && d is not VirtualEntertainmentDevice).
                Select(d => d.BuildAlexaSchemeDevice(effectiveControlledChannelIFaceList, effectiveNonControlledProperties)));

            // The built devices are appended, so any entries the result already held stay in front
            // of them.
            alexaCompatibleDevices.AlexaControllableDevices.AddRange(alexaControllableDevices);
            return alexaCompatibleDevices;
        }
    }
}
