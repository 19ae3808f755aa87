namespace GaldaRel.XmlRpc;

/// <summary>
/// The devices and channels returned by a BIN-RPC listDevices call.
/// </summary>
public class BinRpcDevicesAndChannelsResponse
{
    // TODO(area E): members and implementation (see the callers)
}
