namespace GaldaRel.XmlRpc;

/// <summary>
/// Supplies the debug settings of the gateways.
/// </summary>
public static class DebugSettings
{
    // TODO(area E): members and implementation (see the callers)
}
