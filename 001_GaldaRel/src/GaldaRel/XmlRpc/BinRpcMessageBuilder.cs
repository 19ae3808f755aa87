namespace GaldaRel.XmlRpc;

/// <summary>
/// Builds a BIN-RPC message object (request or response) from what is read; a built request carries the
/// remote address of its sender. The message is also written as JSON text to <see cref="Debug"/>.
/// </summary>
public class BinRpcMessageBuilder : IBinRpcMessageWriter
{
    private string RemoteAddress { get; }

    /// <summary>
    /// The built message.
    /// </summary>
    public BinRpcMessage Result { get; private set; }

    /// <summary>
    /// The JSON text of the built message.
    /// </summary>
    public BinRpcMessageDebugWriter Debug { get; } = new();

    /// <param name="remoteAddress">The address of the sender of the message.</param>
    public BinRpcMessageBuilder(string remoteAddress)
    {
        RemoteAddress = remoteAddress ?? string.Empty;
    }

    /// <inheritdoc />
    public void WriteMessage(BinRpcMessage message)
    {
        Result = message is BinRpcRequest request
            ? new BinRpcRequest(RemoteAddress) { Method = request.Method, Parameters = request.Parameters }
            : message;
        Debug.Write(Result);
    }
}
