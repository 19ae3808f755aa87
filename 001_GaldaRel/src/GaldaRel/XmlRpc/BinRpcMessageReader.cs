namespace GaldaRel.XmlRpc;

/// <summary>
/// Reads a BIN-RPC message from a request or response object.
/// </summary>
public class BinRpcMessageReader : IBinRpcMessageReader
{
    private BinRpcMessage Message { get; }

    public BinRpcMessageReader(BinRpcMessage message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
    }

    /// <inheritdoc />
    public BinRpcMessage ReadMessage() => Message;
}
