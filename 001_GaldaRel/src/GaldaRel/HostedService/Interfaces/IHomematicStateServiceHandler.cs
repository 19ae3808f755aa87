namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Reports the queued CCU states to the backend.
/// </summary>
public interface IHomematicStateServiceHandler
{
    // TODO(area F): members (see the callers)
}
