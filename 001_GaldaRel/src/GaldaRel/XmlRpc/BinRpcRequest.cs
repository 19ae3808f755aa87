namespace GaldaRel.XmlRpc;

/// <summary>
/// A BIN-RPC request (method and parameters).
/// </summary>
public class BinRpcRequest : BinRpcMessage
{
    /// <summary>
    /// The address of the sender of a received request (empty for requests the gateway sends).
    /// </summary>
    public string RemoteAddress { get; }

    /// <summary>
    /// The method name, e.g. "system.multicall".
    /// </summary>
    public string Method { get; set; } = string.Empty;

    /// <summary>
    /// The parameter values.
    /// </summary>
    public ICollection<object> Parameters { get; set; } = new List<object>();

    public BinRpcRequest(string remoteAddress)
    {
        RemoteAddress = remoteAddress ?? string.Empty;
    }
}
