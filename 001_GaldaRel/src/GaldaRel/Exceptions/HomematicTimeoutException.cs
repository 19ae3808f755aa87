namespace GaldaRel.Exceptions;

/// <summary>
/// A request to the CCU timed out.
/// </summary>
public class HomematicTimeoutException : Exception
{
    // TODO(area D): members and implementation (see the callers)
}
