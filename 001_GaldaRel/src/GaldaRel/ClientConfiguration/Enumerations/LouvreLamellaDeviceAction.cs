namespace GaldaRel.ClientConfiguration.Enumerations;

/// <summary>
/// What the lamellas of a louvre do.
/// </summary>
public enum LouvreLamellaDeviceAction
{
    NONE,
    SETVALUE,
    TOGGLE
}
