using Newtonsoft.Json;

namespace GaldaRel.XmlRpc;

/// <summary>
/// The devices and channels returned by a BIN-RPC listDevices call, read from the JSON text of the response
/// (<see cref="BinRpcMessageDebugWriter"/>).
/// </summary>
public class BinRpcDevicesAndChannelsResponse
{
    /// <summary>
    /// The devices and channels (the result array of the response).
    /// </summary>
    [JsonProperty("Result")]
    public IEnumerable<RpcDeviceOrChannel> DevicesAndChannels { get; set; }
}
