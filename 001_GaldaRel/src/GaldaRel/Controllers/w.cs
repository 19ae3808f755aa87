namespace GaldaRel.Controllers;

/// <summary>
/// A wrapper of a result value of a configuration control command.
/// </summary>
public class w<T>
{
    // TODO(area G): members and implementation (see the callers)
}
