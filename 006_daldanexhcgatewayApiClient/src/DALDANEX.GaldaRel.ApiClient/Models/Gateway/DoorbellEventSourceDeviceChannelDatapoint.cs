using System;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway;

/// <summary>
/// Represents the eventsource doorbell- device/channel/datapoint definitions.
/// </summary>
[Serializable]
public class DoorbellEventSourceDeviceChannelDatapoint
{
    /// <summary>
    /// The name of the device.
    /// </summary>
    public string DeviceName { get; set; }

    /// <summary>
    /// The name of the channel.
    /// </summary>
    public string ChannelName { get; set; }

    /// <summary>
    /// The address of the channel.
    /// </summary>
    public string ChannelAddress { get; set; }

    /// <summary>
    /// The type of the datapoint.
    /// </summary>
    public string DatapointType { get; set; }
}
