namespace GaldaRel.ClientConfiguration.Enumerations;

/// <summary>
/// What a louvre does when it is lowered or raised.
/// </summary>
public enum LouvreDeviceAction
{
    NONE,
    SETVALUE,
    DIFF
}
