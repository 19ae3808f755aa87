namespace GaldaRel.XmlRpc.Manager;

/// <summary>
/// Creates, initializes and removes the RPC clients of the users' CCUs.
/// </summary>
public interface IRpcClientInstanceManager
{
    // TODO(area E): members (see the callers)
}
