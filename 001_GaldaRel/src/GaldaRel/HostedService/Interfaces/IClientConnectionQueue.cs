namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Queue of the triggers to update the VPN client inventory.
/// </summary>
public interface IClientConnectionQueue
{
    // TODO(area F): members (see the callers)
}
