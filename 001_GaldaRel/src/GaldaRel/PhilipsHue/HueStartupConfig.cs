/*
 * Newtonsoft.Json data object for the startup part of a light's config: mode, configured flag and
 * brightness.
 */
using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System;

public class HueStartupConfig
{
    [JsonProperty("mode")]
    public String StartupMode { get; set; }

    [JsonProperty("configured")]
    public Boolean IsConfigured { get; set; }

    [JsonProperty("bri")]
    public Int32 Brightness { get; set; }
}
