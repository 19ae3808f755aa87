/*
 * Header preset for an Alexa StateReport with payload version 3 and a new GUID message id. It
 * carries whatever correlation token is passed in.
 */
using System;

namespace GaldaRel.Models.Controller
{
    public class AlexaDeferredChangeReportDirectiveHeader : AlexaDirectiveHeader
    {
        public AlexaDeferredChangeReportDirectiveHeader(string correlationToken)
        {
            DirectiveNamespace = "Alexa";
            DirectiveName = "StateReport";
            PayloadVersion = "3";
            MessageId = Guid.NewGuid().ToString();
            CorrelationToken = correlationToken;
        }
    }
}
