/*
 * Carries an information request: the requested information and its type, scope, room, named room,
 * prefix and program selectors, intent scope and question, the which and which-not flags, a custom
 * slot value and its type, an extra utterance parameter, response and session values, and a
 * SimulateOnly flag. No field is validated here.
 */
using GaldaRel.Models;

namespace GaldaRel.Models.Controller
{
    public class GetInformationRequestModeModel
    {
        public string InformationRequest { get; set; }
        public string InformationType { get; set; }
        public string Scope { get; set; }
        public string Room { get; set; }
        public string NamedRoom { get; set; }
        public string RoomPrefix { get; set; }
        public string Program { get; set; }

        public string InformationIntentScope { get; set; }
        public string InformationIntentQuestion { get; set; }

        public bool AskedWhich { get; set; }
        public bool AskedWhichNot { get; set; }

        public string CustomSlotValue { get; set; }
        public string CustomSlotValueType { get; set; }
        public string AdditionalUtteranceParameter { get; set; }

        public string ResponseIntent { get; set; }
        public string ResponseSession { get; set; }
        public string Session { get; set; }

        public bool SimulateOnly { get; set; }
    }
}
