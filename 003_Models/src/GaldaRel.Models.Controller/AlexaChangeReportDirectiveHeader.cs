/*
 * Header preset for an Alexa ChangeReport with payload version 3, a new GUID message id per
 * instance and no correlation token.
 */
using System;

namespace GaldaRel.Models.Controller
{
    public class AlexaChangeReportDirectiveHeader : AlexaDirectiveHeader
    {
        public AlexaChangeReportDirectiveHeader()
        {
            MessageId = Guid.NewGuid().ToString();
            DirectiveNamespace = "Alexa";
            DirectiveName = "ChangeReport";
            PayloadVersion = "3";
            CorrelationToken = null;
        }
    }
}
