/*
 * Maps an AlexaEventCauseType to the cause string used in Alexa events. Several members share a
 * string: UserInitiatedDeletion is written as APP_INTERACTION, DeviceInteraction as
 * VOICE_INTERACTION, and None as UNDEFINED.
 */
using System;
using GaldaRel.Models.Controller;

namespace DALDANEX.Amazon.Alexa.Models.Extensions
{
    public static class AlexaModelsExtensions
    {
        public static string ToEventCauseString(this AlexaEventCauseType eventCauseType)
        {
            switch (eventCauseType)
            {
                case AlexaEventCauseType.None:
                    return "UNDEFINED";
                case AlexaEventCauseType.PhysicalInteraction:
                    return "PHYSICAL_INTERACTION";
                case AlexaEventCauseType.AppInteraction:
                case AlexaEventCauseType.UserInitiatedDeletion:
                    return "APP_INTERACTION";
                case AlexaEventCauseType.PeriodicPoll:
                    return "PERIODIC_POLL";
                case AlexaEventCauseType.RuleTrigger:
                    return "RULE_TRIGGER";
                case AlexaEventCauseType.VoiceInteraction:
                case AlexaEventCauseType.DeviceInteraction:
                    return "VOICE_INTERACTION";
                default:
                    // A value outside the listed members, such as an integer cast to the enum,
                    // throws here.
                    throw new ArgumentOutOfRangeException(nameof(eventCauseType), eventCauseType, null);
            }
        }
    }
}
