namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Watches the gateways of the clients (CCU ping).
/// </summary>
public interface IGatewayWatcherServiceHandler
{
    // TODO(area F): members (see the callers)
}
