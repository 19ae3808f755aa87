namespace GaldaRel.XmlRpc;

/// <summary>
/// Reads a BIN-RPC message in the binary format.
/// </summary>
public class BinRpcBinaryMessageReader
{
    // TODO(area E): members and implementation (see the callers)
}
