namespace GaldaRel.XmlRpc;

/// <summary>
/// A BIN-RPC response.
/// </summary>
public class BinRpcResponse
{
    // TODO(area E): members and implementation (see the callers)
}
