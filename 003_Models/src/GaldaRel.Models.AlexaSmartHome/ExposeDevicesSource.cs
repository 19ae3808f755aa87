/*
 * Holds a reduced endpoint record with an exposed flag. An extension method turns a sequence of
 * endpoints into a compact JSON array of these records.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GaldaRel.Models.AlexaSmartHome
{
    public class ExposeDevicesSource
    {
        [JsonProperty("endpointId")]
        public string ApplianceId { get; set; }

        [JsonProperty("manufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty("friendlyName")]
        public string FriendlyName { get; set; }

        [JsonProperty("description")]
        public string FriendlyDescription { get; set; }

        [JsonProperty("displayCategories")]
        public List<string> DisplayCategories { get; set; }

        [JsonProperty("exposed")]
        public bool Exposed { get; set; }
    }

    public static class ExposeDevicesExtensions
    {
        /// <summary>
        /// Every endpoint gets the same exposed flag. Null and default values are left out, so
        /// exposed false is not written at all and only true appears. An empty sequence gives "[]".
        /// </summary>
        public static string ToExposeDevicesSource(this IEnumerable<AlexaSmartHomeEndpoint> endpoints, bool exposed)
        {
            return JsonConvert.SerializeObject(endpoints.Select(e => e.ToExposeDevicesSource(exposed)), new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
        }
    }
}
