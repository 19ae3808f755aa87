/*
 * Event made of only a header and a payload, with no endpoint. The header is typed as the concrete
 * AlexaDirectiveHeader, so any of its preset subclasses can be used.
 */
using GaldaRel.Models.Controller;
using Newtonsoft.Json;

namespace GaldaRel.Models
{
    public class AlexaDefaultConnectedHomeResultEventWithoutEndpoint
    {
        [JsonProperty("header")]
        public AlexaDirectiveHeader DirectiveHeader { get; set; }

        [JsonProperty("payload")]
        public object Payload { get; set; }

        public AlexaDefaultConnectedHomeResultEventWithoutEndpoint(AlexaDirectiveHeader header, object payload)
        {
            DirectiveHeader = header;
            Payload = payload;
        }
    }
}
