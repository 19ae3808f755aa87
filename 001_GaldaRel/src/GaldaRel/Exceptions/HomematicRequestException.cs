namespace GaldaRel.Exceptions;

/// <summary>
/// A request to the CCU failed.
/// </summary>
public class HomematicRequestException : Exception
{
    // TODO(area D): members and implementation (see the callers)
}
