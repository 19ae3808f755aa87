namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Queue of the XML-RPC/BIN-RPC event documents received from the CCUs.
/// </summary>
public interface IXmlRpcEventQueue
{
    // TODO(area E): members (see the callers)
}
