/*
 * Holds one configured control variable: identifiers, spoken name, activation flag, scope, the
 * parts of a command request and a sequence number.
 */
using GaldaRel.Controllers;

namespace GaldaRel.Models.Configuration
{
    public class ConfigurationControlVariablesOption
    {
        public int? IseId { get; set; }

        public string? Variablename { get; set; }

        public string? Alexaname { get; set; }

        public bool Activated { get; set; }

        public string Scope { get; set; }

        public string CommandRequest { get; set; }
        public string CommandRequestParameter { get; set; }
        public string CommandRequestParameterModifier { get; set; }
        public string SetValueExpression { get; set; }

        public int Sequence { get; set; }

        /// <summary>
        /// Recomputed on every read: Alexaname is lowercased and passed to
        /// AlexaStringExtensions.CleanApplianceId, while a null or empty Alexaname yields an empty
        /// string instead.
        /// </summary>
        public string ApplianceIdText
        {
            get
            {
                if (!String.IsNullOrEmpty(Alexaname))
                {
                    return AlexaStringExtensions.CleanApplianceId(Alexaname.ToLower());
                }
                return "";
            }
        }
    }
}
