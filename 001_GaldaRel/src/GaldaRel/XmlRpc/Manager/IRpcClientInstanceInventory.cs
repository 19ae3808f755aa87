namespace GaldaRel.XmlRpc.Manager;

/// <summary>
/// Holds the RPC clients of the users' CCUs.
/// </summary>
public interface IRpcClientInstanceInventory
{
    // TODO(area E): members (see the callers)
}
