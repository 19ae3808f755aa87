namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Queue of the CCU states to report to the backend.
/// </summary>
public interface IHomematicStateQueue
{
    // TODO(area F): members (see the callers)
}
