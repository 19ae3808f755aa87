/*
 * JSON shape of a thermostat controller configuration, which lists only its supported modes.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations
{
    /// <summary>
    /// Configuration of an Alexa.ThermostatController capability.
    /// </summary>
    public class ThermostatDeviceConfiguration : IAlexaControllerConfiguration
    {
        /// <summary>
        /// Plain strings, written into the JSON as given.
        /// </summary>
        [JsonProperty("supportedModes")]
        public List<string> SupportedModes { get; set; }
    }
}
