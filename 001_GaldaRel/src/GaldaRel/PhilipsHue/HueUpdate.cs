/*
 * Newtonsoft.Json data object for a light's swupdate section; both values stay strings.
 */
using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;

public class HueUpdate
{
    [JsonProperty("state")]
    public String State { get; set; }

    [JsonProperty("lastinstall")]
    public String LastInstall { get; set; }
}
