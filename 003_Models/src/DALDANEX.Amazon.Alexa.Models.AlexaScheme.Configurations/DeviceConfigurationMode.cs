/*
 * Describes one supported mode: its value and its friendly-name resources. The factory methods
 * build single modes and the list assigned to supportedModes.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations
{
    /// <summary>
    /// A mode of an Alexa.ModeController (an element of configuration.supportedModes).
    /// </summary>
    public class DeviceConfigurationMode
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("modeResources")]
        public FriendlyNameResources ModeResources { get; set; }

        public static DeviceConfigurationMode Create(string value, FriendlyNameResources modeResources)
        {
            return new DeviceConfigurationMode
            {
                Value = value,
                ModeResources = modeResources
            };
        }

        /// <summary>
        /// Keeps the argument order; calling it with no arguments gives an empty list.
        /// </summary>
        public static List<DeviceConfigurationMode> BuildModes(params DeviceConfigurationMode[] modes)
        {
            return new List<DeviceConfigurationMode>(modes);
        }
    }
}
