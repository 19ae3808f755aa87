namespace GaldaRel.NetConfig;

/// <summary>
/// Converts an enqueued BIN-RPC request into Homematic events.
/// </summary>
public interface IBinRpcRequestConverter
{
    // TODO(area E): members (see the callers)
}
