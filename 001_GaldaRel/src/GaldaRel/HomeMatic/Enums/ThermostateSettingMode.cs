namespace GaldaRel.Homematic.Enums;

/// <summary>
/// The control mode a thermostat is switched to.
/// </summary>
public enum ThermostateSettingMode
{
    // TODO(area B): members and values beyond those the callers use
    NONE,
    AutoMode,
    ManuMode,
    DontChange
}
