/*
 * Two option shapes for entertainment devices. EntertainmentChannelOption places a channel, given
 * by id, label, name and custom name, inside a device (IseId and name) and a channel group.
 * VirtualEntertainmentDeviceOption describes a virtual device by id, friendly name and scope,
 * gives its device type and both categories as strings, and holds a network address, port,
 * username and password.
 */
namespace GaldaRel.Models.Configuration
{
    public class EntertainmentChannelOption
    {
        public int ChannelId { get; set; }
        public string ChannelLabel { get; set; }
        public string ChannelName { get; set; }
        public string CustomChannelName { get; set; }
        public int DeviceIseId { get; set; }
        public string DeviceName { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
    }

    public class VirtualEntertainmentDeviceOption
    {
        public int VirtualIseId { get; set; }
        public string FriendlyName { get; set; }
        public string Scope { get; set; }
        public string VirtualEntertainmentDeviceType { get; set; }
        public string ApplianceCategory { get; set; }
        public string DisplayCategory { get; set; }
        public string DeviceAddress { get; set; }
        public int DevicePort { get; set; }
        public string DeviceUsername { get; set; }
        public string DevicePassword { get; set; }
    }
}
