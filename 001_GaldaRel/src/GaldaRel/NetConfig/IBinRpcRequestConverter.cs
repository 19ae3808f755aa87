using GaldaRel.Controllers;

namespace GaldaRel.NetConfig;

/// <summary>
/// Converts an enqueued BIN-RPC request into Homematic events.
/// </summary>
public interface IBinRpcRequestConverter
{
    /// <summary>
    /// Gets the Homematic events of the BIN-RPC request of <paramref name="rpcDocument"/>; false when there are none.
    /// </summary>
    bool TryGetEvents(EnqueuedRpcEventDocument rpcDocument, out ICollection<HomematicEvent> homematicEvents);
}
