namespace GaldaRel.XmlRpc;

/// <summary>
/// Converts a BIN-RPC message from a reader to a writer.
/// </summary>
public class BinRpcMessageConverter
{
    // TODO(area E): members and implementation (see the callers)
}
