/*
 * Maps a system room identifier to a default name, both held as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class SystemRoomName
    {
        #region fields

        #endregion

        #region properties

        public string SystemRoom { get; set; }
        public string DefaultName { get; set; }
        #endregion
    }
}
