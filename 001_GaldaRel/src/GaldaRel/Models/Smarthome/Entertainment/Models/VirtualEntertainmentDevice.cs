/*
 * Describes a virtual entertainment device by id, appliance and friendly names, scope and device
 * type enum. It also holds a network address and port, a single BasicAuth string instead of
 * separate credentials, and the display and appliance category enums.
 */
using GaldaRel.Homematic.Enums;
using GaldaRel.Models.Smarthome.Entertainment.Enumerations;

namespace GaldaRel.Models.Smarthome.Entertainment.Models
{
    public class VirtualEntertainmentDevice
    {
        public int IseId { get; set; }
        public string ApplianceName { get; set; }
        public string FriendlyName { get; set; }
        public string Scope { get; set; }
        public VirtualEntertainmentDeviceType VirtualEntertainmentDeviceType { get; set; }

        public string DeviceAddress { get; set; }
        public int DevicePort { get; set; }
        public string BasicAuth { get; set; }

        public AlexaSmartHomeDeviceDisplayCategory AlexaSmartHomeDeviceDisplayCategory { get; set; }
        public AlexaSmartHomeApplianceCategory AlexaSmartHomeApplianceCategory { get; set; }
    }
}
