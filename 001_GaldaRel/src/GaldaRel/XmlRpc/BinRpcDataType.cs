namespace GaldaRel.XmlRpc;

/// <summary>
/// The type tag (32 bit, big endian) in front of each BIN-RPC value.
/// </summary>
public enum BinRpcDataType
{
    Integer = 0x01,
    Boolean = 0x02,
    String = 0x03,
    Double = 0x04,
    Array = 0x100,
    Struct = 0x101
}
