/*
 * Header preset for an Alexa.Discovery DeleteReport with payload version 3, a new GUID message id
 * per instance and no correlation token.
 */
using System;

namespace GaldaRel.Models.Controller
{
    public class AlexaDeleteReportDirectiveHeader : AlexaDirectiveHeader
    {
        public AlexaDeleteReportDirectiveHeader()
        {
            DirectiveNamespace = "Alexa.Discovery";
            DirectiveName = "DeleteReport";
            PayloadVersion = "3";
            MessageId = Guid.NewGuid().ToString();
            CorrelationToken = null;
        }
    }
}
