namespace GaldaRel.Homematic.Rega.Enums;

/// <summary>
/// The Rega scripts the gateway runs on the CCU.
/// </summary>
public enum RegaScriptType
{
    // TODO(area D): members and values beyond those the callers use
    Test,
    GetDevices
}
