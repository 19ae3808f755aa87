/*
 * Wraps an AlexaEventCauseType and writes only its string form under "type". That string is
 * computed by ToEventCauseString on each read, so an unmapped value throws during serialization.
 */
using DALDANEX.Amazon.Alexa.Models.Extensions;
using Newtonsoft.Json;

namespace GaldaRel.Models.Controller
{
    public class AlexaEventCause
    {
        [JsonProperty("type")]
        public string EventCauseType => AlexaEventCauseType.ToEventCauseString();

        [JsonIgnore]
        public AlexaEventCauseType AlexaEventCauseType { get; }

        public AlexaEventCause(AlexaEventCauseType eventCauseType)
        {
            AlexaEventCauseType = eventCauseType;
        }
    }
}
