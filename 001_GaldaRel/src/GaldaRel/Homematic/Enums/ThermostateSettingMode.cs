namespace GaldaRel.Homematic.Enums;

/// <summary>
/// The control mode a thermostat is switched to.
/// </summary>
public enum ThermostateSettingMode
{
    /// <summary>
    /// NONE is the zero value, so a default field reads as NONE.
    /// </summary>
    NONE,
    AutoMode,
    ManuMode,
    DontChange
}
