using GaldaRel.Homematic.Api;

namespace GaldaRel.XmlRpc.Manager;

/// <summary>
/// Creates, initializes and removes the RPC clients of the users' CCUs.
/// </summary>
public interface IRpcClientInstanceManager
{
    /// <summary>
    /// Gets the RPC client registered at the CCU with the interface id <paramref name="interfaceName"/>.
    /// </summary>
    bool RpcClientOfInterface(string interfaceName, out RpcClient rpcClient);

    /// <summary>
    /// Gets the RPC clients (one per interface) of the user.
    /// </summary>
    IEnumerable<RpcClient> RpcClientsOfUser(string username);

    /// <summary>
    /// Gets the RPC clients whose interface is observed by ping.
    /// </summary>
    IEnumerable<RpcClient> ObservableClients();

    /// <summary>
    /// De-initializes the RPC clients of the user at the CCU and removes them.
    /// </summary>
    Task<List<RpcClient>> RemoveRpcClientInstance(string username);

    /// <summary>
    /// Creates the missing RPC clients of the user and initializes all of them at the CCU.
    /// </summary>
    Task<RpcInterfaceInitialization> AddRpcClientInstance(string centralUnitAddress,
        string authorizationUsername, string authorizationPassword,
        string username);
}
