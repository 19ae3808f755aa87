/*
 * Models the messages sent to the Alexa event gateway. A change report pairs a context, which
 * holds the reported properties, with an event made of a header, an endpoint and a payload.
 * Endpoints form a small hierarchy: SmartHomeRequestEndpointId carries only the id, and
 * SmartHomeRequestEndpoint adds a scope with a token type and a token. The parameterless
 * constructors let Json.NET create these objects when it reads JSON.
 */
using System.Collections.Generic;
using System.Linq;
using DALDANEX.Amazon.Alexa.Models.Events.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.Events
{
    /// <summary>
    /// Has no members; it serves as a common base type for gateway events.
    /// </summary>
    public class AlexaEventGatewayEvent
    {
    }

    public class AlexaDefaultConnectedHomeChangeReportEvent : AlexaEventGatewayEvent
    {
        [JsonProperty("context")]
        public AlexaDefaultConnectedHomeResultContext AlexaDefaultConnectedHomeResultContext { get; set; }

        [JsonProperty("event")]
        public AlexaDefaultConnectedHomeResultEvent AlexaDefaultConnectedHomeResultEvent { get; set; }
    }

    public class AlexaDefaultConnectedHomeResultContext
    {
        [JsonProperty("properties")]
        public List<AlexaResponseReportProperties> Properties { get; set; }

        /// <summary>
        /// ToList copies the sequence right away, so a null argument throws ArgumentNullException.
        /// </summary>
        public AlexaDefaultConnectedHomeResultContext(IEnumerable<AlexaResponseReportProperties> properties)
        {
            Properties = properties.ToList();
        }
    }

    public class AlexaDefaultConnectedHomeResultEvent
    {
        [JsonProperty("header")]
        public IAlexaDirectiveHeader DirectiveHeader { get; set; }

        /// <summary>
        /// Typed as object so that either endpoint class is written with its own fields, with or
        /// without "scope".
        /// </summary>
        [JsonProperty("endpoint")]
        public object Endpoint { get; set; }

        [JsonProperty("payload")]
        public object Payload { get; set; }

        public AlexaDefaultConnectedHomeResultEvent(IAlexaDirectiveHeader header, SmartHomeRequestEndpoint endpoint, object payload)
        {
            DirectiveHeader = header;
            Endpoint = endpoint;
            Payload = payload;
        }

        /// <summary>
        /// This overload writes only "endpointId" and never a scope.
        /// </summary>
        public AlexaDefaultConnectedHomeResultEvent(IAlexaDirectiveHeader header, string endpointId, object payload)
        {
            DirectiveHeader = header;
            Endpoint = new SmartHomeRequestEndpointId(endpointId);
            Payload = payload;
        }
    }

    public class AlexaResponseReportProperties
    {
        [JsonProperty("instance")]
        public string Instance { get; set; }

        [JsonProperty("namespace")]
        public string PropertyNamespace { get; set; }

        [JsonProperty("name")]
        public string PropertyName { get; set; }

        [JsonProperty("value")]
        public object PropertyValue { get; set; }

        [JsonProperty("timeOfSample")]
        public string TimeOfSample { get; set; }

        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        [JsonProperty("uncertaintyInMilliseconds")]
        public int UncertaintyInMilliseconds { get; set; }
    }

    public class SmartHomeRequestEndpointId
    {
        [JsonProperty("endpointId")]
        public string EndpointId { get; set; }

        public SmartHomeRequestEndpointId()
        {
        }

        public SmartHomeRequestEndpointId(string endpointId)
        {
            EndpointId = endpointId;
        }
    }

    public class SmartHomeRequestEndpoint : SmartHomeRequestEndpointId
    {
        [JsonProperty("scope")]
        public SmartHomeRequestScope Scope { get; set; }

        public SmartHomeRequestEndpoint()
        {
        }

        public SmartHomeRequestEndpoint(string endpointId, string accessTokenType, string accessToken)
        {
            EndpointId = endpointId;
            Scope = new SmartHomeRequestScope(accessTokenType, accessToken);
        }
    }

    public class SmartHomeRequestScope
    {
        [JsonProperty("type")]
        public string AuthorizationType { get; set; }

        [JsonProperty("token")]
        public string AuthorizationToken { get; set; }

        public SmartHomeRequestScope()
        {
        }

        public SmartHomeRequestScope(string accessTokenType, string accessToken)
        {
            AuthorizationType = accessTokenType;
            AuthorizationToken = accessToken;
        }
    }
}
