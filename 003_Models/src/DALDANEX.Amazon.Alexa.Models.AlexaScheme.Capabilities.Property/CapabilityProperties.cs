using System.Collections.Generic;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Property
{
    /// <summary>
    /// The "properties" object of a capability: the supported property names and how they are reported.
    /// </summary>
    public class CapabilityProperties
    {
        [JsonProperty("supported")]
        public List<CapabilitySupportedProperty> Supported { get; set; }

        [JsonProperty("proactivelyReported")]
        public bool ProactivelyReported { get; set; }

        [JsonProperty("retrievable")]
        public bool Retrievable { get; set; }
    }

    public class CapabilitySupportedProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
