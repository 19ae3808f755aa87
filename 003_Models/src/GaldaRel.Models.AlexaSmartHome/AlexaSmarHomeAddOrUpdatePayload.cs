/*
 * Holds an array of full endpoint descriptions plus a scope, written under the keys "endpoints"
 * and "scope".
 */
using DALDANEX.Amazon.Alexa.Models.Events;
using Newtonsoft.Json;

namespace GaldaRel.Models.AlexaSmartHome
{
    public class AlexaSmarHomeAddOrUpdatePayload
    {
        [JsonProperty("endpoints")]
        public AlexaSmartHomeEndpoint[] Endpoints { get; set; }

        [JsonProperty("scope")]
        public SmartHomeRequestScope Scope { get; set; }
    }
}
