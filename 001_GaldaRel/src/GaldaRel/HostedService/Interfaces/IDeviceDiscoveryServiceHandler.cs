namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Runs the queued device discoveries.
/// </summary>
public interface IDeviceDiscoveryServiceHandler
{
    // TODO(area F): members (see the callers)
}
