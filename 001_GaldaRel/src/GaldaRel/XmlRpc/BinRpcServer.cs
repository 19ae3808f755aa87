namespace GaldaRel.XmlRpc;

/// <summary>
/// The BIN-RPC server receiving the BIN-RPC calls of the CCUs.
/// </summary>
public class BinRpcServer
{
    // TODO(area E): members and implementation (see the callers)
}
