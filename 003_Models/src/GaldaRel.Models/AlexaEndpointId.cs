/*
 * Endpoint reference that holds only the id, written as "endpointId".
 */
using Newtonsoft.Json;

namespace GaldaRel.Models
{
    public class AlexaEndpointId
    {
        [JsonProperty("endpointId")]
        public string EndpointId { get; set; }
    }
}
