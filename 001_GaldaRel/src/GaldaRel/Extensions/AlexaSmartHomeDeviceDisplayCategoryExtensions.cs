using GaldaRel.Homematic.Enums;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for the AlexaSmartHomeDeviceDisplayCategories
/// </summary>
public static class AlexaSmartHomeDeviceDisplayCategoryExtensions
{
    /// <summary>
    /// Extension method to convert a list of <see cref="GaldaRel.Homematic.Enums.AlexaSmartHomeDeviceDisplayCategory"/> to a list of string.
    /// </summary>
    /// <param name="categories">The categories.</param>
    /// <returns>A list of string</returns>
    public static List<string> ToDisplayCategories(this List<AlexaSmartHomeDeviceDisplayCategory> categories)
    {
        // Note: Notice that the return value is all-uppercase with underscore. However, the payload from the browser or emulator uses a space instead of an underscore and all-lowercase characters.
        return categories.Select(c => c switch
        {
            AlexaSmartHomeDeviceDisplayCategory.ActivityTrigger => "ACTIVITY_TRIGGER",
            AlexaSmartHomeDeviceDisplayCategory.SceneTrigger => "SCENE_TRIGGER",
            AlexaSmartHomeDeviceDisplayCategory.TemperatureSensor => "TEMPERATURE_SENSOR",
            AlexaSmartHomeDeviceDisplayCategory.Doorbell => "DOORBELL",
            AlexaSmartHomeDeviceDisplayCategory.InteriorBlind => "INTERIOR_BLIND",
            AlexaSmartHomeDeviceDisplayCategory.ExteriorBlind => "EXTERIOR_BLIND",
            AlexaSmartHomeDeviceDisplayCategory.SecuritySystem => "SECURITY_SYSTEM",
            AlexaSmartHomeDeviceDisplayCategory.SecurityPanel => "SECURITY_PANEL",
            AlexaSmartHomeDeviceDisplayCategory.Other or AlexaSmartHomeDeviceDisplayCategory.Switch or AlexaSmartHomeDeviceDisplayCategory.SmartLock or AlexaSmartHomeDeviceDisplayCategory.SmartPlug or AlexaSmartHomeDeviceDisplayCategory.Camera or AlexaSmartHomeDeviceDisplayCategory.Door or AlexaSmartHomeDeviceDisplayCategory.Light or AlexaSmartHomeDeviceDisplayCategory.Speakers or AlexaSmartHomeDeviceDisplayCategory.Thermostat or AlexaSmartHomeDeviceDisplayCategory.Tv => c.ToString().ToUpper(),
            _ => throw new ArgumentOutOfRangeException(nameof(c), c, null)
        }).ToList();
    }

    /// <summary>
    /// Extension method to convert a list of <see cref="GaldaRel.Homematic.Enums.AlexaSmartHomeApplianceCategory"/> to a list of string.
    /// </summary>
    /// <param name="categories">The categories.</param>
    /// <returns>A list of string</returns>
    public static List<string> ToApplianceCategories(this List<AlexaSmartHomeApplianceCategory> categories)
    {
        // Note: Notice that the return value is all-uppercase with underscore. However, the payload from the browser or emulator uses a space instead of an underscore and all-lowercase characters.
        return categories.Where(c => c != AlexaSmartHomeApplianceCategory.None).Select(c => c switch
        {
            AlexaSmartHomeApplianceCategory.ActivityTrigger => "ACTIVITY_TRIGGER",
            AlexaSmartHomeApplianceCategory.SceneTrigger => "SCENE_TRIGGER",
            AlexaSmartHomeApplianceCategory.InteriorBlind => "INTERIOR_BLIND",
            AlexaSmartHomeApplianceCategory.Switch or AlexaSmartHomeApplianceCategory.SmartLock or AlexaSmartHomeApplianceCategory.SmartPlug or AlexaSmartHomeApplianceCategory.Camera or AlexaSmartHomeApplianceCategory.Light or AlexaSmartHomeApplianceCategory.Thermostat or AlexaSmartHomeApplianceCategory.Tv => c.ToString().ToUpper(),
            AlexaSmartHomeApplianceCategory.None => "OTHER",
            _ => throw new ArgumentOutOfRangeException(nameof(c), c, null)
        }).ToList();
    }
}
