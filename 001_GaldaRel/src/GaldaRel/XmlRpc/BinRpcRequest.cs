namespace GaldaRel.XmlRpc;

/// <summary>
/// A BIN-RPC request (method and parameters).
/// </summary>
public class BinRpcRequest
{
    // TODO(area E): members and implementation (see the callers)
}
