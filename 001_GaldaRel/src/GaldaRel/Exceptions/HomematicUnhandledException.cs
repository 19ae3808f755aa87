namespace GaldaRel.Exceptions;

/// <summary>
/// An unexpected failure of a request to the CCU.
/// </summary>
public class HomematicUnhandledException : Exception
{
    // TODO(area D): members and implementation (see the callers)
}
