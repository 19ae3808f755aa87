namespace GaldaRel.ClientConfiguration.Enumerations;

/// <summary>
/// What the lamellas of a louvre do.
/// </summary>
public enum LouvreLamellaDeviceAction
{
    // TODO(area B): members and values beyond those the callers use
    NONE,
    SETVALUE,
    TOGGLE
}
