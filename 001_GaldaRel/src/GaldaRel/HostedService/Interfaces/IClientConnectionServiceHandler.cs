namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Updates the VPN client inventory on the queued triggers.
/// </summary>
public interface IClientConnectionServiceHandler
{
    // TODO(area F): members (see the callers)
}
