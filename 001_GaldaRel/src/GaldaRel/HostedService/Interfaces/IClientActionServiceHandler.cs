namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Runs the queued client actions.
/// </summary>
public interface IClientActionServiceHandler
{
    // TODO(area F): members (see the callers)
}
