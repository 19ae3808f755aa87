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
    public static string ToFriendlyString(this VirtualGroupTypeEnum virtualGroupType)
    {
        return virtualGroupType switch
        {
            VirtualGroupTypeEnum.Lights => "Lights",
            VirtualGroupTypeEnum.Heater => "Heater",
            VirtualGroupTypeEnum.Louvres => "Louvres",
            _ => "None"
        };
    }

    /// <summary>
    /// Gets the Alexa display categories of a virtual room group device.
    /// </summary>
    /// <param name="virtualGroupType">The virtual group type.</param>
    /// <returns>The display categories</returns>
    public static List<AlexaSmartHomeDeviceDisplayCategory> ToDisplayCategory(this VirtualGroupTypeEnum virtualGroupType)
    {
        return virtualGroupType switch
        {
            VirtualGroupTypeEnum.Lights => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.Light },
            VirtualGroupTypeEnum.Heater => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.Thermostat },
            VirtualGroupTypeEnum.Louvres => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.ExteriorBlind },
            _ => new List<AlexaSmartHomeDeviceDisplayCategory> { AlexaSmartHomeDeviceDisplayCategory.Other }
        };
    }

    /// <summary>
    /// Gets the Alexa appliance categories (v2) of a virtual room group device.
    /// </summary>
    /// <param name="virtualGroupType">The virtual group type.</param>
    /// <returns>The appliance categories</returns>
    public static List<AlexaSmartHomeApplianceCategory> ToApplianceCategory(this VirtualGroupTypeEnum virtualGroupType)
    {
        return virtualGroupType switch
        {
            VirtualGroupTypeEnum.Lights => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.Light },
            VirtualGroupTypeEnum.Heater => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.Thermostat },
            VirtualGroupTypeEnum.Louvres => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.InteriorBlind },
            _ => new List<AlexaSmartHomeApplianceCategory> { AlexaSmartHomeApplianceCategory.None }
        };
    }
}
