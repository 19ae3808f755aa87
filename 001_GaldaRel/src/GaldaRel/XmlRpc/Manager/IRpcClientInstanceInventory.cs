namespace GaldaRel.XmlRpc.Manager;

/// <summary>
/// Holds the RPC clients of the users' CCUs.
/// </summary>
public interface IRpcClientInstanceInventory
{
    /// <summary>
    /// Gets all RPC clients (initialized or not).
    /// </summary>
    IEnumerable<RpcClient> AllRcpClients();

    /// <summary>
    /// Gets the RPC clients whose interface is observed by ping.
    /// </summary>
    IEnumerable<RpcClient> ObservableClients();

    /// <summary>
    /// Gets the RPC clients of the user by interface.
    /// </summary>
    IReadOnlyDictionary<BidCosInterface, RpcClient> RpcClientsOfUser(string username);

    /// <summary>
    /// Gets the RPC client registered with the interface id <paramref name="interfaceName"/>.
    /// </summary>
    bool RpcClientOfInterface(string interfaceName, out RpcClient rpcClient);

    /// <summary>
    /// Adds or replaces the RPC client of the user for the client's interface.
    /// </summary>
    void AddOrUpdate(string username, RpcClient rpcClient);

    /// <summary>
    /// Removes all RPC clients of the user.
    /// </summary>
    void Remove(string username);
}
