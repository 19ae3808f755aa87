namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Processes the queued XML-RPC/BIN-RPC event documents.
/// </summary>
public interface IXmlRpcMessageHandler
{
    // TODO(area E): members (see the callers)
}
