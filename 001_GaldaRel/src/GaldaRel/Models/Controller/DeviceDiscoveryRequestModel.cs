/*
 * Carries a device discovery request: mode, scopes, API version and scope user name as strings,
 * the directive header, a flag for returning user errors and an event source description.
 */
using GaldaRel.Models;

namespace GaldaRel.Models.Controller
{
    public class DeviceDiscoveryRequestModel
    {
        public string DiscoveryMode { get; set; }
        public string Scopes { get; set; }
        public string ApiVersion { get; set; }
        public string ScopeUsername { get; set; }
        public AlexaDirectiveHeader DirectiveHeader { get; set; }
        public bool ReturnUserError { get; set; }
        public string EventSourceDescription { get; set; }
    }
}
