namespace GaldaRel.NetConfig.Interfaces;

/// <summary>
/// The connection of the gateway to the HConnect backend.
/// </summary>
public interface IHConnectBackend
{
    // TODO(area F): members (see the callers)
}
