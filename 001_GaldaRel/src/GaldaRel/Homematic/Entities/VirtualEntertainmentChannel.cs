using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// The channel of a virtual entertainment device as it is reported to Alexa (ChannelController "channel").
/// </summary>
public class VirtualEntertainmentChannel
{
    /// <summary>
    /// The channel number.
    /// </summary>
    [JsonProperty("number")]
    public string Number { get; set; }

    /// <summary>
    /// The call sign of the channel.
    /// </summary>
    [JsonProperty("callSign")]
    public string CallSign { get; set; }

    /// <summary>
    /// The call sign of the affiliate of the channel.
    /// </summary>
    [JsonProperty("affiliateCallSign")]
    public string AffiliateCallSign { get; set; }

    /// <summary>
    /// Creates the channel from (number, call sign, affiliate call sign).
    /// </summary>
    public static implicit operator VirtualEntertainmentChannel((string Number, string CallSign, string AffiliateCallSign) channel)
        => new() { Number = channel.Number, CallSign = channel.CallSign, AffiliateCallSign = channel.AffiliateCallSign };
}
