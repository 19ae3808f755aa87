namespace GaldaRel.ClientConfiguration.Enumerations;

/// <summary>
/// What a louvre does when it is lowered or raised.
/// </summary>
public enum LouvreDeviceAction
{
    // TODO(area B): members and values beyond those the callers use
    NONE,
    SETVALUE,
    DIFF
}
