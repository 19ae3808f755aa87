/*
 * Base header that writes namespace, name, payload version, message id and correlation token as
 * JSON. The subclasses fill these fields in their constructors.
 */
using DALDANEX.Amazon.Alexa.Models.Events.Interfaces;
using Newtonsoft.Json;

namespace GaldaRel.Models.Controller
{
    public class AlexaDirectiveHeader : IAlexaDirectiveHeader
    {
        [JsonProperty("namespace")]
        public string DirectiveNamespace { get; set; }

        [JsonProperty("name")]
        public string DirectiveName { get; set; }

        [JsonProperty("payloadVersion")]
        public string PayloadVersion { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("correlationToken")]
        public string CorrelationToken { get; set; }

        public AlexaDirectiveHeader()
        {
        }

        /// <summary>
        /// Sets only the correlation token. All other fields stay null unless they are assigned
        /// later.
        /// </summary>
        public AlexaDirectiveHeader(string correlationToken)
        {
            CorrelationToken = correlationToken;
        }
    }
}
