using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities
{
    /// <summary>
    /// The "capabilityResources" of a capability instance: its friendly names.
    /// </summary>
    public class CapabilityResources
    {
        [JsonProperty("friendlyNames")]
        public List<IFriendlyNameDescriptor> FriendlyNames { get; set; }

        public static CapabilityResources Include(IFriendlyNameDescriptor[] friendlyNames)
        {
            return new CapabilityResources
            {
                FriendlyNames = new List<IFriendlyNameDescriptor>(friendlyNames)
            };
        }
    }
}
