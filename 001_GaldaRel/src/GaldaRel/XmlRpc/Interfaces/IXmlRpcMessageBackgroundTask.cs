namespace GaldaRel.XmlRpc.Interfaces;

/// <summary>
/// Processes a chunk of XML-RPC/BIN-RPC event documents received from the CCUs.
/// </summary>
public interface IXmlRpcMessageBackgroundTask
{
    // TODO(area E): members (see the callers)
}
