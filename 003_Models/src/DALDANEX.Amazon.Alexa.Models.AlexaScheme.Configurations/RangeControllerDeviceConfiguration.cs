/*
 * JSON shape of a range controller configuration: the supported range, an optional unit and
 * optional presets. The optional members are left out when null.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations
{
    /// <summary>
    /// Configuration of an Alexa.RangeController capability.
    /// </summary>
    public class RangeControllerDeviceConfiguration : IAlexaControllerConfiguration
    {
        [JsonProperty("supportedRange")]
        public RangeControllerSupportedRange SupportedRange { get; set; }

        [JsonProperty("unitOfMeasure", NullValueHandling = NullValueHandling.Ignore)]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("presets", NullValueHandling = NullValueHandling.Ignore)]
        public IPreset[] Presets { get; set; }
    }

    /// <summary>
    /// All three values are integers, so a range with fractional bounds or steps cannot be
    /// expressed.
    /// </summary>
    public class RangeControllerSupportedRange
    {
        [JsonProperty("minimumValue")]
        public int MinimumValue { get; set; }

        [JsonProperty("maximumValue")]
        public int MaximumValue { get; set; }

        /// <summary>
        /// Serialized as "precision", next to the bounds inside "supportedRange".
        /// </summary>
        [JsonProperty("precision")]
        public int Precision { get; set; }
    }
}
