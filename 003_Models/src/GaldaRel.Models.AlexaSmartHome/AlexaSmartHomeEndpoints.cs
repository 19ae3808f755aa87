/*
 * Lists endpoints by id only, with one scope for the whole list. AlexaDeleteReportEventPayload
 * derives from this class.
 */
using GaldaRel.Models.Controller;
using DALDANEX.Amazon.Alexa.Models.Events;
using Newtonsoft.Json;

namespace GaldaRel.Models.AlexaSmartHome
{
    public class AlexaSmartHomeEndpoints
    {
        [JsonProperty("endpoints")]
        public AlexaEndpointId[] Endpoints { get; set; }
        [JsonProperty("scope")]
        public SmartHomeRequestScope Scope { get; set; }
    }
}
