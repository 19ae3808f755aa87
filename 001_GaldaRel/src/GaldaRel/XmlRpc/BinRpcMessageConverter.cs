namespace GaldaRel.XmlRpc;

/// <summary>
/// Converts a BIN-RPC message from a reader to a writer (e.g. from the binary stream to objects and back).
/// </summary>
public class BinRpcMessageConverter
{
    /// <summary>
    /// Reads one message from <paramref name="reader"/> and writes it to <paramref name="writer"/>.
    /// </summary>
    public void Convert(IBinRpcMessageReader reader, IBinRpcMessageWriter writer)
    {
        writer.WriteMessage(reader.ReadMessage());
    }
}
