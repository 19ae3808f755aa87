using Newtonsoft.Json;

namespace GaldaRel.PhilipsHue;

using System.Collections.Generic;

/// <summary>
/// Data transfer object containing informations about the HUE Bridge configuration including connected components
/// </summary>
public class HueConfiguration
{
    /// <summary>
    /// Information about the connected components
    /// </summary>
    [JsonProperty("hueLights")]
    public List<HueLight> Lights { get; set; } = [];
}
