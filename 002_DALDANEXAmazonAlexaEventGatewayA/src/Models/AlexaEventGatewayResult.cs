/*
 * Result of one send attempt, built fluently: WithStatus creates the instance and the other
 * methods add details, the exposed log and the sent event, each returning the same object so calls
 * can be chained.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
using System;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models
{
    public class AlexaEventGatewayResult
    {
        public AlexaEventGatewayStatus Status { get; private set; }

        public string StatusDetails { get; private set; }

        public Exception Exception { get; }
        public object SentEvent { get; set; }

        public EventGatewayLog ExposedLog { get; set; }

        /// <summary>
        /// Status has a private setter, so this factory is the only way to give a result its
        /// status.
        /// </summary>
        public static AlexaEventGatewayResult WithStatus(AlexaEventGatewayStatus status)
        {
            return new AlexaEventGatewayResult
            {
                Status = status
            };
        }

        public AlexaEventGatewayResult WithStatusDetails(string details)
        {
            this.StatusDetails = details;
            return this;
        }
        
        public AlexaEventGatewayResult WithExposedLog(EventGatewayLog log)
        {
            this.ExposedLog = log;
            return this;
        }

        /// <summary>
        /// SentEvent is typed as object, so any event shape can be attached without conversion.
        /// </summary>
        public AlexaEventGatewayResult SetSentEvent(object sentEvent)
        {
            this.SentEvent = sentEvent;
            return this;
        }


    }
}
