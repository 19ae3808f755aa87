namespace GaldaRel.XmlRpc;

/// <summary>
/// Target of a BIN-RPC message for <see cref="BinRpcMessageConverter"/>.
/// </summary>
public interface IBinRpcMessageWriter
{
    /// <summary>
    /// Writes the message.
    /// </summary>
    void WriteMessage(BinRpcMessage message);
}
