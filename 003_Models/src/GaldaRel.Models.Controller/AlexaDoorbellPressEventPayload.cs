/*
 * Builds a doorbell press payload with a cause and a timestamp. The time is kept as a DateTime and
 * formatted only when serialized.
 */
using System;
using Newtonsoft.Json;

namespace GaldaRel.Models.Controller
{
    public class AlexaDoorbellPressEventPayload : IAlexaEventPayload
    {
        [JsonIgnore]
        private DateTime EventTimestampObject { get; }

        [JsonProperty("cause")]
        public AlexaEventCause EventCause { get; private set; }

        [JsonProperty("timestamp")]
        public string EventTimestamp => $"{EventTimestampObject:s}.00Z";

        /// <summary>
        /// Takes the current UTC time when the object is built, not when it is serialized.
        /// </summary>
        public AlexaDoorbellPressEventPayload(AlexaEventCauseType eventCauseType)
        {
            EventCause = new AlexaEventCause(eventCauseType);
            EventTimestampObject = DateTime.UtcNow;
        }

        public AlexaDoorbellPressEventPayload(AlexaEventCauseType eventCauseType, DateTime utcTimestamp)
        {
            EventCause = new AlexaEventCause(eventCauseType);
            EventTimestampObject = utcTimestamp;
        }
    }
}
