namespace GaldaRel.HostedService;

/// <summary>
/// Queue of the actions (initialize, remove) on VPN clients.
/// </summary>
public interface IClientActionQueue
{
    // TODO(area F): members (see the callers)
}
