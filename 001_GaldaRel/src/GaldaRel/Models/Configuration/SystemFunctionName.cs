/*
 * Maps a system function identifier to a default name, both held as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class SystemFunctionName
    {
        #region fields
        #endregion

        #region properties

        public string SystemFunction { get; set; }
        public string DefaultName { get; set; }
        #endregion
    }
}
