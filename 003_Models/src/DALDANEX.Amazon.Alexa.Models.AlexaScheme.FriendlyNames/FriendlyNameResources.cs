/*
 * Collects friendly name descriptors into the list written under the "friendlyNames" key.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames
{
    /// <summary>
    /// Resources holding friendly names (e.g. the "modeResources" of a mode).
    /// </summary>
    public class FriendlyNameResources
    {
        [JsonProperty("friendlyNames")]
        public List<IFriendlyNameDescriptor> FriendlyNames { get; set; }

        /// <summary>
        /// The params array is copied into a new list, so later changes to the caller's array don't
        /// reach the resources. A call with no arguments gives an empty list; an explicit null
        /// makes the List constructor throw.
        /// </summary>
        public static FriendlyNameResources Create(params IFriendlyNameDescriptor[] friendlyNames)
        {
            return new FriendlyNameResources
            {
                FriendlyNames = new List<IFriendlyNameDescriptor>(friendlyNames)
            };
        }
    }
}
