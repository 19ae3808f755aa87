namespace GaldaRel.Homematic.Rega.Interfaces;

/// <summary>
/// Supplies the Rega scripts sent to the CCU.
/// </summary>
public interface IRegaScripts
{
    // TODO(area D): members (see the callers)
}
