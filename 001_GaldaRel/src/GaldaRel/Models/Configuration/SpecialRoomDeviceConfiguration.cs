/*
 * Holds a named entry with a trade, a description pattern and a SpecialRoomsOnlyPattern, all as
 * plain strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class SpecialRoomDeviceConfiguration
    {
        #region fields
        #endregion

        #region properties

        public string Name { get; set; }
        public string Trade { get; set; }
        public string DescriptionPattern { get; set; }
        public string SpecialRoomsOnlyPattern { get; set; }
        #endregion
    }
}
