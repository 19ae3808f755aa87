namespace GaldaRel.XmlRpc;

/// <summary>
/// A BIN-RPC response: the result value, or for a fault the struct with faultCode and faultString.
/// </summary>
public class BinRpcResponse : BinRpcMessage
{
    /// <summary>
    /// The result value (null for an empty response).
    /// </summary>
    public object Result { get; set; }

    /// <summary>
    /// The response is a fault.
    /// </summary>
    public bool IsFault { get; set; }

    /// <summary>
    /// Creates a fault response.
    /// </summary>
    public static BinRpcResponse Fault(int faultCode, string faultString) => new()
    {
        IsFault = true,
        Result = new Dictionary<string, object> { ["faultCode"] = faultCode, ["faultString"] = faultString ?? string.Empty }
    };
}
