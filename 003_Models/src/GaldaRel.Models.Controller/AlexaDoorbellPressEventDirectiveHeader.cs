/*
 * Header preset for an Alexa.DoorbellEventSource DoorbellPress with payload version 3, a new GUID
 * message id per instance and no correlation token.
 */
using System;

namespace GaldaRel.Models.Controller
{
    public class AlexaDoorbellPressEventDirectiveHeader : AlexaDirectiveHeader
    {
        public AlexaDoorbellPressEventDirectiveHeader()
        {
            MessageId = Guid.NewGuid().ToString();
            DirectiveNamespace = "Alexa.DoorbellEventSource";
            DirectiveName = "DoorbellPress"; 
            PayloadVersion = "3";
            CorrelationToken = null;
        }
    }
}
