namespace GaldaRel.Homematic.Enums;

/// <summary>
/// The kind of target temperature a thermostat is set to.
/// </summary>
public enum TemperatureSettingMode
{
    /// <summary>
    /// NONE is the zero value, so an unset or default field reads as NONE.
    /// </summary>
    NONE,
    FIXED,
    ECO,
    COMFORT,
    ON,
    OFF,
    PRG
}
