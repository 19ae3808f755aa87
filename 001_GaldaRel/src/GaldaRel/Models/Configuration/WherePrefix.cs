/*
 * Pairs a prefix string with the list of room names it applies to.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class WherePrefix
    {
        public string Prefix { get; set; }
        public List<string> RoomNames { get; set; }
    }
}
