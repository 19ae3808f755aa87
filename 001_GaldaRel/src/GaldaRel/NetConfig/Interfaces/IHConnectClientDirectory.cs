namespace GaldaRel.NetConfig.Interfaces;

/// <summary>
/// The directory of the clients: their configurations and gateways.
/// </summary>
public interface IHConnectClientDirectory
{
    // TODO(area F): members (see the callers)
}
