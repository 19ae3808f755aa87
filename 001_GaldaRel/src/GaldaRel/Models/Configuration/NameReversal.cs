/*
 * Groups a named list of names with a reversal pattern and its reversal string, plus the
 * ReversalOnly and UseRealRoomName flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class NameReversal
    {
        #region fields
        #endregion

        #region properties
        public string NameReversalName { get; set; }
        public List<string> Names { get; set; }
        public string ReversalPattern { get; set; }
        public string Reversal { get; set; }

        public bool ReversalOnly { get; set; }
        public bool UseRealRoomName { get; set; }
        #endregion
    }
}
