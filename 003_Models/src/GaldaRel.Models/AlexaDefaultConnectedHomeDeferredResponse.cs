/*
 * Wraps an event that has no endpoint under the JSON key "event".
 */
using GaldaRel.Models.Controller;
using Newtonsoft.Json;

namespace GaldaRel.Models
{
    public class AlexaDefaultConnectedHomeDeferredResponse
    {
        [JsonProperty("event")]
        public AlexaDefaultConnectedHomeResultEventWithoutEndpoint ResultEvent { get; set; }
    }
}
