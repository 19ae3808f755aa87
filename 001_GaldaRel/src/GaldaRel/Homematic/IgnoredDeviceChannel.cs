using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.XmlRpc.Enums;

using Newtonsoft.Json;

namespace GaldaRel.Homematic;

/// <summary>
/// A device channel that was not added to the Alexa smart home devices, with the reason.
/// </summary>
public class IgnoredDeviceChannel
{
    /// <summary>
    /// Gets or sets the device of the channel.
    /// </summary>
    [JsonIgnore]
    public Device Device { get; set; }

    /// <summary>
    /// Gets or sets the real (original) name of the channel.
    /// </summary>
    public string RealChannelname { get; set; }

    /// <summary>
    /// Gets or sets the reason why the channel is ignored.
    /// </summary>
    public IgnoredDeviceChannelReason IgnoreReasonValue { get; set; }

    /// <summary>
    /// Gets the readable reason why the channel is ignored.
    /// </summary>
    public string IgnoreReason => HomematicEventToReportExtensions.ToEnumString(IgnoreReasonValue);

    /// <summary>
    /// Gets the ignored device channels of the last device discovery of a gateway.
    /// </summary>
    /// <param name="gateway">The gateway.</param>
    /// <returns>The ignored device channels; empty when the gateway has not discovered devices yet</returns>
    public static IEnumerable<IgnoredDeviceChannel> OfGateway(ICcuGateway gateway)
    {
        // A null gateway, a gateway without a device repository yet, or a null list all give an
        // empty sequence. Callers can therefore enumerate the result without checking for null.
        return gateway?.DeviceRepository?.GetIgnoredDeviceChannels() ?? Enumerable.Empty<IgnoredDeviceChannel>();
    }
}
