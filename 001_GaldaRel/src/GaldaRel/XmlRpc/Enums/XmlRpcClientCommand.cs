namespace GaldaRel.XmlRpc.Enums;

/// <summary>
/// The XML-RPC methods the gateway calls on the CCU.
/// </summary>
public enum XmlRpcClientCommand
{
    // TODO(area E): members and values beyond those the callers use
    Init,
    ReportValueUsage,
    ListDevices,
    GetAllMetadata,
    GetMetadata,
    Ping,
    ListMethods
}
