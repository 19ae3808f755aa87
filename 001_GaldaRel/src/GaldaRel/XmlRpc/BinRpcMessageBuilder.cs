namespace GaldaRel.XmlRpc;

/// <summary>
/// Builds a BIN-RPC message (request or response object) from what is read.
/// </summary>
public class BinRpcMessageBuilder
{
    // TODO(area E): members and implementation (see the callers)
}
