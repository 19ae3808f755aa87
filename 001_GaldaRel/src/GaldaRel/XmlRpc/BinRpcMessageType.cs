namespace GaldaRel.XmlRpc;

/// <summary>
/// The message type byte following the "Bin" header of a BIN-RPC message.
/// </summary>
public enum BinRpcMessageType : byte
{
    Request = 0x00,
    Response = 0x01,
    Fault = 0xFF
}
