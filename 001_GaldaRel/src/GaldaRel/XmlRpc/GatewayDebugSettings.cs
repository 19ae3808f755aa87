namespace GaldaRel.XmlRpc;

/// <summary>
/// The debug settings of a gateway.
/// </summary>
public class GatewayDebugSettings
{
    // TODO(area E): members and implementation (see the callers)
}
