namespace GaldaRel.XmlRpc;

/// <summary>
/// Writes a BIN-RPC message in the binary format.
/// </summary>
public class BinRpcMessageWriter
{
    // TODO(area E): members and implementation (see the callers)
}
