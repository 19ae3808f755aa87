namespace GaldaRel.XmlRpc;

/// <summary>
/// Source of a BIN-RPC message for <see cref="BinRpcMessageConverter"/>.
/// </summary>
public interface IBinRpcMessageReader
{
    /// <summary>
    /// Reads the next message.
    /// </summary>
    BinRpcMessage ReadMessage();
}
