namespace GaldaRel.XmlRpc;

/// <summary>
/// Handles the BIN-RPC requests received by a BIN-RPC server.
/// </summary>
public class BinRpcDefaultRequestHandler
{
    // TODO(area E): members and implementation (see the callers)
    protected virtual Task<BinRpcResponse> HandleRequestAsync(BinRpcRequest request) => throw new NotImplementedException();
}
