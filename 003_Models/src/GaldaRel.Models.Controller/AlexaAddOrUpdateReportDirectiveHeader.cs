/*
 * Header preset for an Alexa.Discovery AddOrUpdateReport with payload version 3, a new GUID
 * message id per instance and no correlation token.
 */
using System;

namespace GaldaRel.Models.Controller
{
    public class AlexaAddOrUpdateReportDirectiveHeader : AlexaDirectiveHeader
    {
        public AlexaAddOrUpdateReportDirectiveHeader()
        {
            MessageId = Guid.NewGuid().ToString();
            DirectiveNamespace = "Alexa.Discovery";
            DirectiveName = "AddOrUpdateReport";
            PayloadVersion = "3";
            CorrelationToken = null;
        }
    }
}
