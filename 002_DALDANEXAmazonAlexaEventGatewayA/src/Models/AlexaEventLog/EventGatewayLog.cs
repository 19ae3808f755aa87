/*
 * Records one send attempt to the gateway, with who sent it, which appliances it touched, the
 * status and the raw response. Create returns null when no source id is given, so a log is only
 * produced for identified sources. WithExposedLog on AlexaEventGatewayResult can therefore receive
 * null and store it.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog
{
    public class EventGatewayLog
    {
        public static EventGatewayLog Create(Guid? sourceId, string username, int connectedAccountId,
            AlexaEventGatewayEventType eventType,
            AlexaEventGatewayStatus status,
            ICollection<string> affectedApplianceIds, 
            string eventResponse,
            int responseStatusCode, 
            object eventPayload)
        {
            // With no source id there is nothing to key the log on, so no record is made at all
            // instead of one holding an empty Guid.
            if (sourceId == null) 
                return null;

            return new EventGatewayLog
            {
                EventSourceId = sourceId.Value,
                EventType = eventType,
                Timestamp = DateTime.UtcNow,
                SendEventResult = status,
                Username = username,
                ConnectedAccountId = connectedAccountId,
                AffectedApplianceIds = affectedApplianceIds,
                EventResponse = eventResponse,
                EventResponseStatusCode = responseStatusCode,
                EventPayload = eventPayload == null ? "" : JsonConvert.SerializeObject(eventPayload, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None, 
                    NullValueHandling = NullValueHandling.Ignore, 
                    DefaultValueHandling = DefaultValueHandling.Ignore
                })
            };
        }

        public Guid EventSourceId { get; set; }
        public AlexaEventGatewayEventType EventType { get; set; }
        public DateTime Timestamp { get; set; }
        public string Username { get; set; }
        public int ConnectedAccountId { get; set; }
        public string EventPayload { get; set; }
        /// <summary>
        /// Holds the caller's collection reference, so later changes to that collection show up in
        /// the log.
        /// </summary>
        public ICollection<string> AffectedApplianceIds { get; set; }
        public AlexaEventGatewayStatus SendEventResult { get; set; }
        public string EventResponse { get; set; }
        public int EventResponseStatusCode { get; set; }
    }
}
