/*
 * JSON shape of a mode controller configuration: whether its modes are ordered, and the modes
 * themselves.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations
{
    /// <summary>
    /// Configuration of an Alexa.ModeController capability.
    /// </summary>
    public class ModeControllerDeviceConfiguration : IAlexaControllerConfiguration
    {
        [JsonProperty("ordered")]
        public bool Ordered { get; set; }

        /// <summary>
        /// Typically built with DeviceConfigurationMode.BuildModes.
        /// </summary>
        [JsonProperty("supportedModes")]
        public List<DeviceConfigurationMode> SupportedModes { get; set; }
    }
}
