namespace GaldaRel.NetConfig.Interfaces;

/// <summary>
/// The router: gateways of the clients, backend and the router configuration.
/// </summary>
public interface IHConnectRouter
{
    // TODO(area F): members (see the callers)
}
