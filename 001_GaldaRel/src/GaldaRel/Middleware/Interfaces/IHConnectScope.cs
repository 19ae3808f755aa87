namespace GaldaRel.Middleware.Interfaces;

/// <summary>
/// The user and gateway of the current request.
/// </summary>
public interface IHConnectScope
{
    // TODO(area G): members (see the callers)
}
