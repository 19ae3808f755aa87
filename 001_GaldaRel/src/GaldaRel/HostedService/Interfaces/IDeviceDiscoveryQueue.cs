namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Queue of the device discoveries to run for the clients.
/// </summary>
public interface IDeviceDiscoveryQueue
{
    // TODO(area F): members (see the callers)
}
