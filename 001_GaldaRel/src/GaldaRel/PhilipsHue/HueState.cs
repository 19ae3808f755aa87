/*
 * Newtonsoft.Json data object for a Hue light's state. Keys missing from the JSON leave booleans
 * false, integers 0 and strings null, so a light without color support reads hue, sat and ct as 0.
 */
using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;
using System.Collections.Generic;

public class HueState
{
    [JsonProperty("reachable")]
    public Boolean IsReachable { get; set; }

    [JsonProperty("on")]
    public Boolean IsOn { get; set; }

    [JsonProperty("transitiontime")]
    public Int32 TransitionTime { get; set; }

    [JsonProperty("alert")]
    public String Alert { get; set; }

    // Dimmable specific

    [JsonProperty("mode")]
    public String Mode { get; set; }

    [JsonProperty("bri")]
    public Int32 Brightness { get; set; }

    // Color Temperature Light specific

    [JsonProperty("ct")]
    public Int32 ColorTemperature { get; set; }

    [JsonProperty("colormode")]
    public String ColorMode { get; set; }

    // Color Light specific

    [JsonProperty("hue")]
    public Int32 ColorLightHue { get; set; }

    [JsonProperty("sat")]
    public Int32 ColorLightSaturation { get; set; }

    [JsonProperty("effect")]
    public String ColorLightEffect { get; set; }

    /// <summary>
    /// Has no JsonProperty, so Newtonsoft matches it only by the property name itself,
    /// case-insensitively, not by a Hue key.
    /// </summary>
    public List<Decimal> ColorLightCoordinates { get; set; }

}
