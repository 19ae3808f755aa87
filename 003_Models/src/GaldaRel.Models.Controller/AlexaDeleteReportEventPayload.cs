/*
 * Marks the id-only endpoint list with its scope as an event payload and adds no fields.
 */
using GaldaRel.Models.AlexaSmartHome;

namespace GaldaRel.Models.Controller
{
    public class AlexaDeleteReportEventPayload : AlexaSmartHomeEndpoints, IAlexaEventPayload
    {
    }
}
