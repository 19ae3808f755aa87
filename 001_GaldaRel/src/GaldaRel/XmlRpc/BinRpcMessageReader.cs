namespace GaldaRel.XmlRpc;

/// <summary>
/// Reads a BIN-RPC message from a request object.
/// </summary>
public class BinRpcMessageReader
{
    // TODO(area E): members and implementation (see the callers)
}
