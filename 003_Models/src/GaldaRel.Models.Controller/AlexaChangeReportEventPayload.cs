/*
 * Builds a change report payload shaped as {"change":{"cause":{...},"properties":[...]}}. The
 * cause is stored as an enum and is turned into its string only when serialized, through
 * AlexaEventCause.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.Events;
using Newtonsoft.Json;

namespace GaldaRel.Models.Controller
{
    public class AlexaChangePayloadObject
    {
        [JsonProperty("cause")]
        public AlexaEventCause EventCause { get; private set; }
        [JsonProperty("properties")]
        public IEnumerable<AlexaResponseReportProperties> ChangedProperties { get; set; }

        public AlexaChangePayloadObject(AlexaEventCauseType eventCauseType, IEnumerable<AlexaResponseReportProperties> changedProperties)
        {
            EventCause = new AlexaEventCause(eventCauseType);
            ChangedProperties = changedProperties;
        }
    }

    public class AlexaChangeReportEventPayload : IAlexaEventPayload
    {
        [JsonProperty("change")]
        public AlexaChangePayloadObject ChangeReportDetails { get; private set; }

        public AlexaChangeReportEventPayload(AlexaEventCauseType eventCauseType, IEnumerable<AlexaResponseReportProperties> changedProperties)
        {
            ChangeReportDetails = new AlexaChangePayloadObject(eventCauseType, changedProperties);
        }
    }
}
