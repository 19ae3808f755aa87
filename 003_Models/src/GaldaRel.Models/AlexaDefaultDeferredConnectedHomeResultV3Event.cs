/*
 * Nests a header, an untyped payload and an id-only endpoint under the key "event". The payload is
 * written with the fields of whatever object is assigned.
 */
using Newtonsoft.Json;

namespace GaldaRel.Models
{
    public class AlexaDefaultDeferredConnectedHomeResultV3Event
    {
        [JsonProperty("event")]
        public AlexaDefaultDeferredConnectedHomeResultV3 Event { get; set; }
    }

    public class AlexaDefaultDeferredConnectedHomeResultV3
    {
        [JsonProperty("header")]
        public GaldaRel.Models.Controller.AlexaDirectiveHeader AlexaResultHeader { get; set; }

        [JsonProperty("payload")]
        public object Payload { get; set; }

        [JsonProperty("endpoint")]
        public AlexaEndpointId Endpoint { get; set; }
    }
}
