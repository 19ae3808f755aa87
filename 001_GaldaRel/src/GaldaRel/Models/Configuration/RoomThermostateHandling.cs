/*
 * Thermostat settings: a usage mode enum, a flag for removing normal thermostats, name and reverse
 * patterns, a real-room-name flag and a list of multi-word room names.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;

namespace GaldaRel.Models.Configuration
{
    public class RoomThermostateHandling
    {
        public RoomThermostateUsageEnum RoomThermostateUsage { get; set; }
        public bool RemoveNormalThermostates { get; set; }
        public string NamePattern { get; set; }
        public string ReversePattern { get; set; }
        public bool UseRealRoomName { get; set; }
        public List<string> RoomsWithMoreThanOneWord { get; set; }
    }
}
