namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Posts XML-RPC method calls to a CCU.
/// </summary>
public interface IXmlRpcApiClient
{
    // TODO(area E): members (see the callers)
}
