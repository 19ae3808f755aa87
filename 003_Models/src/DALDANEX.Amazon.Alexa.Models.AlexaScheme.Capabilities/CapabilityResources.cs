/*
 * A capability's resources, which carry only the friendly names inherited from
 * FriendlyNameResources.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities
{
    /// <summary>
    /// The "capabilityResources" of a capability instance: its friendly names.
    /// </summary>
    public class CapabilityResources : FriendlyNameResources
    {
        /// <summary>
        /// Copies the array into a new list. A null array throws ArgumentNullException from the
        /// List constructor.
        /// </summary>
        public static CapabilityResources Include(IFriendlyNameDescriptor[] friendlyNames)
        {
            return new CapabilityResources
            {
                FriendlyNames = new List<IFriendlyNameDescriptor>(friendlyNames)
            };
        }
    }
}
