/*
 * Two plain data holders without JSON attributes. The first describes a device record with its
 * category, its owning user id and its network address, port and credentials. The second describes
 * a requested action on an appliance, with its parameters and scopes and the directive header and
 * scoped endpoint types from the Alexa event models.
 */
namespace GaldaRel.Models.Controller
{
    public class VirtualEntertainmentDevice
    {
        public int VirtualIseId { get; set; }
        public string FriendlyName { get; set; }
        public string Scope { get; set; }
        public string VirtualEntertainmentDeviceType { get; set; }
        public string ApplianceCategory { get; set; }
        public string DisplayCategory { get; set; }
        public int UserId { get; set; }
        public string DeviceAddress { get; set; }
        public int DevicePort { get; set; }
        public string DeviceUsername { get; set; }
        public string DevicePassword { get; set; }

        public VirtualEntertainmentDevice()
        {
        }
    }

    public class DeviceActionRequestModel
    {
        public string ApplianceId { get; set; }

        public string Instance { get; set; }

        public string Action { get; set; }

        public bool SimulateOnly { get; set; }

        /// <summary>
        /// Parameters are untyped objects, so the consumer must know the expected types for each
        /// action.
        /// </summary>
        public object[] Parameter { get; set; }

        public string Scopes { get; set; }

        public AlexaDirectiveHeader DirectiveHeader { get; set; }

        public DALDANEX.Amazon.Alexa.Models.Events.SmartHomeRequestEndpoint Endpoint { get; set; }

        public string PayloadVersion { get; set; }

        public bool Ifttt { get; set; }
    }
}
