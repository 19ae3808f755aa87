namespace GaldaRel.XmlRpc.Enums;

/// <summary>
/// The XML-RPC methods the gateway calls on the CCU.
/// </summary>
public enum XmlRpcClientCommand
{
    /// <summary>
    /// WithCommand turns each value into a method name through ToXmlRpcMethodname.
    /// </summary>
    Init,
    ReportValueUsage,
    ListDevices,
    GetAllMetadata,
    GetMetadata,
    Ping,
    ListMethods
}
