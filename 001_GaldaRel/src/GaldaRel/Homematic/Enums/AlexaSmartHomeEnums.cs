/*
 * Enumerates Alexa appliance categories, display categories and command parameter comparisons. The
 * two category enums share names but not numbers: Light is 7 in the first and 8 in the second. Map
 * between them by name, not by cast.
 */
namespace GaldaRel.Homematic.Enums;

public enum AlexaSmartHomeApplianceCategory
{
        None = 0,
        ActivityTrigger = 1,
        SceneTrigger = 2,
        Switch = 3,
        SmartLock = 4,
        SmartPlug = 5,
        Camera = 6,
        Light = 7,
        Thermostat = 8,
        Tv = 9,
        InteriorBlind = 10
}

public enum AlexaSmartHomeDeviceDisplayCategory
{
        Other = 0,
        ActivityTrigger = 1,
        SceneTrigger = 2,
        Switch = 3,
        SmartLock = 4,
        SmartPlug = 5,
        Camera = 6,
        Door = 7,
        Light = 8,
        Speakers = 9,
        TemperatureSensor = 10,
        Thermostat = 11,
        Tv = 12,
        Doorbell = 13,
        SecurityPanel = 14,
        InteriorBlind = 15,
        ExteriorBlind = 16,
        SecuritySystem = 17,
}

/// <summary>
/// Zero is Invalid, so an unset modifier field reads as invalid and not as Equal.
/// </summary>
public enum AlexaCommandRequestParameterModifierEnum
{
    Invalid = 0,
    Equal = 1,
    NotEqual = 2,
    Greater = 3,
    GreaterOrEqual = 4,
    Less = 5,
    LessOrEqual = 6,
    Null = 7,
    NotNull = 8,
    Always = 9,
}
