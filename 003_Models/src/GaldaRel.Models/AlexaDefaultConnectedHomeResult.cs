/*
 * Top-level response that pairs a context with an event and serializes both to compact JSON.
 */
using System.Globalization;
using DALDANEX.Amazon.Alexa.Models.Events;
using Newtonsoft.Json;

namespace GaldaRel.Models
{
    public class AlexaDefaultConnectedHomeResult
    {
        [JsonProperty("context")]
        public AlexaDefaultConnectedHomeResultContext Context { get; set; }

        [JsonProperty("event")]
        public AlexaDefaultConnectedHomeResultEvent ResultEvent { get; set; }

        public string Serialize(CultureInfo cultureInfo = null)
        {
            // Null and default values are dropped, so for example UncertaintyInMilliseconds 0 and
            // false flags are not written.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            };
            // The culture changes only when one is given. Otherwise Json.NET keeps its default
            // invariant culture.
            if (cultureInfo != null)
            {
                jsonSerializerSettings.Culture = cultureInfo;
            }

            return JsonConvert.SerializeObject(this, jsonSerializerSettings);
        }
    }
}
