/*
 * Describes one endpoint in discovery JSON, including its capabilities. It can also be reduced to
 * an ExposeDevicesSource, which keeps the descriptive fields, drops Capabilities and adds an
 * exposed flag.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using Newtonsoft.Json;

namespace GaldaRel.Models.AlexaSmartHome
{
    public class AlexaSmartHomeEndpoint
    {
        /// <summary>
        /// DisplayCategories is passed on by reference, so a change to the list on one object shows
        /// on the other.
        /// </summary>
        public ExposeDevicesSource ToExposeDevicesSource(bool exposed)
        {
            return new ExposeDevicesSource
            {
                ApplianceId = ApplianceId,
                ManufacturerName = ManufacturerName,
                FriendlyDescription = FriendlyDescription,
                FriendlyName = FriendlyName,
                DisplayCategories = DisplayCategories,
                Exposed = exposed
            };
        }

        #region AlexaEndpoint

        /// <summary>
        /// Stored as ApplianceId in code but written as "endpointId" in JSON.
        /// </summary>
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

        [JsonProperty("capabilities")]
        public List<Capability> Capabilities { get; set; }

        #endregion
    }
}
