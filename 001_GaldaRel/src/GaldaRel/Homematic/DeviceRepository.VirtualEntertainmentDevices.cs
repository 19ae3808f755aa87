/*
 * Turns each configured virtual entertainment device option into two linked objects, a
 * VirtualEntertainmentDevice and an Alexa smart home device, both carrying the same appliance id.
 * For Kodi entries it also reads a channel stream through the gateway and turns each channel group
 * into TV channels for that device. Everything is collected into a single
 * AlexaCompatibleDevicesResult, and options with an unknown type are left out of it.
 */
using System.Text;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using GaldaRel.Models.Smarthome.Entertainment.Enumerations;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic
{
    public partial class DeviceRepository
    {
        #region Virtual entertainment devices

        /// <summary>
        /// Creates the configured virtual entertainment devices (Kodi, LG Hub) with their Alexa devices and, for Kodi,
        /// the TV channels read through the CCU's kodidiscovery.cgi.
        /// </summary>
        /// <param name="configuration">The client configuration.</param>
        /// <param name="gateway">The gateway of the client.</param>
        /// <returns>The Alexa devices, the TV channels and the virtual entertainment devices.</returns>
        private async Task<AlexaCompatibleDevicesResult> CreateVirtualEntertainmentDevices(HConnectClientConfiguration configuration, ICcuGateway gateway)
        {
            Logger.LogInformation("Repository is creating virtual entertainment devices. Devicelist follows");
            var result = new AlexaCompatibleDevicesResult();

            foreach (var option in configuration.VirtualEntertainmentDevices)
            {
                // The parse ignores case, so "kodi" matches Kodi. An unparseable type skips the
                // whole option, so neither an entertainment device nor an Alexa device is created
                // for it.
                if (!Enum.TryParse(option.VirtualEntertainmentDeviceType, true, out VirtualEntertainmentDeviceType deviceType))
                {
                    Logger.LogWarning("Virtual entertainment device '{Name}' has the unknown type '{Type}'. Ignored", option.FriendlyName, option.VirtualEntertainmentDeviceType);
                    continue;
                }

                // A null, empty or unknown category string makes TryParse fail, so both categories
                // fall back to Tv.
                var displayCategory = Enum.TryParse(option.DisplayCategory, true, out AlexaSmartHomeDeviceDisplayCategory dc) ? dc : AlexaSmartHomeDeviceDisplayCategory.Tv;
                var applianceCategory = Enum.TryParse(option.ApplianceCategory, true, out AlexaSmartHomeApplianceCategory ac) ? ac : AlexaSmartHomeApplianceCategory.Tv;
                // For example, VirtualIseId 5 gives "HCVED_5". This string is used as both the
                // entertainment device's ApplianceName and the Alexa device's ApplianceId, which
                // ties the two together.
                var applianceId = $"HCVED_{option.VirtualIseId}";

                // BasicAuth is the base64 of the UTF-8 text "username:password", so user "a" with
                // password "b" gives "YTpi". It stays empty when no username is configured, even
                // if a password is set.
                var entertainmentDevice = new VirtualEntertainmentDevice
                {
                    IseId = option.VirtualIseId,
                    ApplianceName = applianceId,
                    FriendlyName = option.FriendlyName,
                    Scope = option.Scope,
                    VirtualEntertainmentDeviceType = deviceType,
                    DeviceAddress = option.DeviceAddress,
                    DevicePort = option.DevicePort,
                    BasicAuth = string.IsNullOrEmpty(option.DeviceUsername)
                        ? string.Empty
                        : Convert.ToBase64String(Encoding.UTF8.GetBytes($"{option.DeviceUsername}:{option.DevicePassword}")),
                    AlexaSmartHomeDeviceDisplayCategory = displayCategory,
                    AlexaSmartHomeApplianceCategory = applianceCategory
                };
                result.VirtualEntertainmentDevices.Add(entertainmentDevice);

                var alexaSmartHomeDevice = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>().ForDeviceType(AlexaSmartHomeDeviceTypeEnum.VirtualEntertainmentDevice)
                    .WithDisplayCategories(displayCategory)
                    .WithApplianceCategories(applianceCategory);
                alexaSmartHomeDevice.ApplianceId = applianceId;
                alexaSmartHomeDevice.ManufacturerName = configuration.CustomDeviceManufacturerName;
                alexaSmartHomeDevice.ModelName = $"HMGW: VIRTUAL_ENTERTAINMENT_DEVICE ({deviceType})";
                alexaSmartHomeDevice.Version = configuration.AlexaDeviceVersion;
                // A null friendly name becomes an empty string instead of null.
                alexaSmartHomeDevice.FriendlyName = option.FriendlyName?.CleanFriendlyName() ?? "";
                alexaSmartHomeDevice.FriendlyDescription = $"Virtuelles Unterhaltungsgerät ({deviceType}) '{option.FriendlyName}'";
                alexaSmartHomeDevice.IsReachable = true;
                // The Alexa device offers only the power actions. The fixed capabilities add the
                // power and channel controller interfaces on top of the defaults.
                alexaSmartHomeDevice.Actions = new[] { "turnOn", "turnOff" };
                // A scope is added only when one is configured, so an empty scope never ends up in
                // the list.
                if (!string.IsNullOrEmpty(option.Scope))
                {
                    alexaSmartHomeDevice.Scopes.Add(option.Scope);
                }

                alexaSmartHomeDevice.FixedCapabilities = CapabilityFactory.DefaultCapabilities().Include(
                    CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, AlexaInterfaceCapabilityName.Power),
                    CapabilityFactory.Capability(AlexaSmartHomeInterface.ChannelControllerInterface, null, false, false));
                alexaSmartHomeDevice.LogDevice(Logger);
                result.SmartHomeDevices.Add(alexaSmartHomeDevice);

                // Non-Kodi devices are complete at this point, because their Alexa device has
                // already been added to the result.
                if (deviceType != VirtualEntertainmentDeviceType.Kodi)
                {
                    continue;
                }

                // The null-conditional chain turns a missing groups section into an empty list, so
                // that device simply gets no channels.
                var kodiGroupsAndChannels = CreateKodiChannels(await gateway.GetVirtualEntertainmentDeviceStream(entertainmentDevice), Encoding.UTF8);
                var channelGroups = kodiGroupsAndChannels?.Groups?.KodiChannelGroups?.ChannelGroups ?? new();
                foreach (var channelGroup in channelGroups)
                {
                    // The channels of a group come from the first Channels entry whose GroupId
                    // equals the group's id. Groups without a match, or without channels, add
                    // nothing.
                    var channels = kodiGroupsAndChannels.Channels?.FirstOrDefault(c => c.GroupContent?.GroupId == channelGroup.ChannelGroupId)?.GroupContent?.Channels?.Channel;
                    if (channels != null)
                    {
                        result.EntertainmentDeviceTvChannels.AddRange(CreateEntertainmentDeviceTvChannels(entertainmentDevice, channelGroup.ChannelGroupId, channelGroup.Name, channels));
                    }
                }
            }

            // Both counts cover all options together, including every channel from every Kodi
            // device.
            Logger.LogInformation("Repository has created {Count} virtual entertainment devices with {Channels} channels",
                result.VirtualEntertainmentDevices.Count, result.EntertainmentDeviceTvChannels.Count);
            return result;
        }

        #endregion
    }
}
