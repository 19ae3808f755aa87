namespace GaldaRel.Homematic.Enums;

/// <summary>
/// The kind of target temperature a thermostat is set to.
/// </summary>
public enum TemperatureSettingMode
{
    // TODO(area B): members and values beyond those the callers use
    NONE,
    FIXED,
    ECO,
    COMFORT,
    ON,
    OFF,
    PRG
}
