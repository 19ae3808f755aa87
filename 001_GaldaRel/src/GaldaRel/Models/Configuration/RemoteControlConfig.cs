/*
 * Holds an IncludeDevices flag, a list of excluded room names, and the TurnOn and TurnOff
 * datapoint types.
 */
using GaldaRel.Homematic.Enums;

namespace GaldaRel.Models.Configuration
{
    public class RemoteControlConfig
    {
        public bool IncludeDevices { get; set; }

        public List<String> ExcludeRooms { get; set; }

        public DeviceChannelDatapointType TurnOnDatapointType { get; set; }
        public DeviceChannelDatapointType TurnOffDatapointType { get; set; }
    }
}
