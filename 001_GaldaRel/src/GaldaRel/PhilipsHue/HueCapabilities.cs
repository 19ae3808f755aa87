/*
 * Newtonsoft.Json data objects for a Hue light's capabilities section: a certified flag, a control
 * block with dimming, lumen, color temperature range and color gamut, and a streaming block with
 * renderer and proxy flags. Absent integer and boolean keys leave 0 and false.
 */
using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;
using System.Collections.Generic;

public class HueCapabilities
{
    [JsonProperty("certified")]
    public Boolean IsCertified { get; set; }

    [JsonProperty("control")]
    public HueCapabilityControl Control { get; set; }

    [JsonProperty("streaming")]
    public HueCapabilityStreaming Streaming { get; set; }
}

public class HueCapabilityControl
{
    [JsonProperty("mindimlevel")]
    public Int32 MinimumDimmLevel { get; set; }

    [JsonProperty("maxlumen")]
    public Int32 MaximumLumen { get; set; }

    [JsonProperty("ct")]
    public HueColorTemperature ColorTemperature { get; set; }

    // Color Light specific

    [JsonProperty("colorgamuttype")]
    public String ColorLightColorGamutType { get; set; }

    /// <summary>
    /// Bound to the colorgamut array as one decimal list per array element.
    /// </summary>
    [JsonProperty("colorgamut")]
    public List<List<Decimal>> CologLightColorGamut { get; set; }
}

public class HueCapabilityStreaming
{
    [JsonProperty("renderer")]
    public Boolean CanBeUsedAsStreamingRenderer { get; set; }

    [JsonProperty("proxy")]
    public Boolean CanBeUsedAsStreamingProxy { get; set; }
}

/// <summary>
/// Lower and upper bounds of the ct range, kept as integers.
/// </summary>
public class HueColorTemperature
{
    [JsonProperty("min")]
    public Int32 Minimum { get; set; }

    [JsonProperty("max")]
    public Int32 Maximum { get; set; }
}
