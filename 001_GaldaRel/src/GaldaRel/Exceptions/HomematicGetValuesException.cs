namespace GaldaRel.Exceptions;

/// <summary>
/// The CCU did not return all requested values.
/// </summary>
public class HomematicGetValuesException : Exception
{
    // TODO(area D): members and implementation (see the callers)
}
