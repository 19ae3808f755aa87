/*
 * Flat record of one TV channel: its group id and name, its channel name, id and label, and the
 * device name and IseId it belongs to.
 */
namespace GaldaRel.Models.Smarthome.Entertainment.Models
{
    public class EntertainmentDeviceTvChannel
    {
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public string ChannelName { get; set; }
        public int ChannelId { get; set; }
        public string ChannelLabel { get; set; }
        public string Devicename { get; set; }
        public int DeviceIseId { get; set; }
    }
}
