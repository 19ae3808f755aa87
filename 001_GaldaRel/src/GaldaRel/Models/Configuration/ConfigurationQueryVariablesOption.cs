/*
 * Holds one queried variable: an optional IseId, variable and spoken names, an activation flag, a
 * scope and the SpeechData text, with no derived members.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GaldaRel.Models.Configuration
{
    public class ConfigurationQueryVariablesOption
    {
        public int? IseId { get; set; }

        public string? Variablename { get; set; }

        public string? Alexaname { get; set; }

        public bool Activated { get; set; }

        public string Scope { get; set; }

        public string SpeechData { get; set; }
    }
}
