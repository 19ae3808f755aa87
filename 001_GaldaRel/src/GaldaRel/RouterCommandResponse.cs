namespace GaldaRel;

/// <summary>
/// The result of a command of the router to the backend.
/// </summary>
public class RouterCommandResponse
{
    // TODO(area F): members and implementation (see the callers)
}
