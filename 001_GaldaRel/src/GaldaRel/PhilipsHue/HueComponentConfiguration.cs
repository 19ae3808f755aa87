/*
 * Newtonsoft.Json data object for a light's config section; the "archetype" key maps to
 * Architecture and "startup" to a nested HueStartupConfig.
 */
using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;

public class HueComponentConfiguration
{
    [JsonProperty("archetype")]
    public String Architecture { get; set; }

    [JsonProperty("function")]
    public String Function { get; set; }

    [JsonProperty("direction")]
    public String Direction { get; set; }

    [JsonProperty("startup")]
    public HueStartupConfig StartupConfig { get; set; }
}
