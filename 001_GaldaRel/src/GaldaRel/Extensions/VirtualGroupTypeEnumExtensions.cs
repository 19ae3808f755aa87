using GaldaRel.Homematic;
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for the <see cref="VirtualGroupTypeEnum"/> (virtual room group devices)
/// </summary>
public static class VirtualGroupTypeEnumExtensions
{
    /// <summary>
    /// Gets the name of a virtual room group type, used in the appliance ids of the virtual room group devices.
    /// </summary>
    /// <param name="virtualGroupType">The virtual group type.</param>
    /// <returns>The name of the group type</returns>
    public static string ToFriendlyString(this VirtualGroupTypeEnum virtualGroupType) => virtualGroupType.ToString();

    /// <summary>
    /// Gets the Alexa display categories of a virtual room group device.
    /// </summary>
    /// <param name="virtualGroupType">The virtual group type.</param>
    /// <returns>The display categories</returns>
    public static List<AlexaSmartHomeDeviceDisplayCategory> ToDisplayCategory(this VirtualGroupTypeEnum virtualGroupType)
    {
        return new List<AlexaSmartHomeDeviceDisplayCategory>
        {
            virtualGroupType switch
            {
                VirtualGroupTypeEnum.Lights => AlexaSmartHomeDeviceDisplayCategory.Light,
                VirtualGroupTypeEnum.Heater => AlexaSmartHomeDeviceDisplayCategory.Thermostat,
                VirtualGroupTypeEnum.Louvres => AlexaSmartHomeDeviceDisplayCategory.ExteriorBlind,
                _ => AlexaSmartHomeDeviceDisplayCategory.Other
            }
        };
    }

    /// <summary>
    /// Gets the Alexa appliance categories (v2) of a virtual room group device.
    /// </summary>
    /// <param name="virtualGroupType">The virtual group type.</param>
    /// <returns>The appliance categories</returns>
    public static List<AlexaSmartHomeApplianceCategory> ToApplianceCategory(this VirtualGroupTypeEnum virtualGroupType)
    {
        return new List<AlexaSmartHomeApplianceCategory>
        {
            virtualGroupType switch
            {
                VirtualGroupTypeEnum.Lights => AlexaSmartHomeApplianceCategory.Light,
                VirtualGroupTypeEnum.Heater => AlexaSmartHomeApplianceCategory.Thermostat,
                VirtualGroupTypeEnum.Louvres => AlexaSmartHomeApplianceCategory.InteriorBlind,
                _ => AlexaSmartHomeApplianceCategory.None
            }
        };
    }
}
