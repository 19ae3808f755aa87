/*
 * Fluent builder for an outgoing gateway event, marked for transient registration under
 * ISendAlexaGatewayEvent. EventType must be set before WithPayload or WithContext, because both
 * choose their behaviour by switching on it and reject Undefined. For sets the receiver and
 * account, OfApplianceId and WithCorrellationToken just store values, and WithPayload builds a
 * payload object that depends on the event type.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.DependencyInjection.Attributes;
using GaldaRel.Models.Controller;
using System;
using System.Collections.Generic;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models
{
    [AutoRegisterTransient(typeof(ISendAlexaGatewayEvent))]
    public class SendAlexaGatewayEvent : ISendAlexaGatewayEvent
    {
        public string ApplianceId { get; private set; }
        public string CorrellationToken { get; private set; }
        /// <summary>
        /// Including username will disambiguate who caused this event: You or another user in your Alexa Home.
        /// Including accountId will disambiguate from which Smart Home skill the event originated.
        /// </summary>
        public string Receiver { get; private set; }
        public int? ConnectedAccountId { get; private set; }
        public AlexaEventGatewayEventType EventType { get; set; }
        public object EventContext { get; set; }
        public AlexaEventCauseType PayloadEventCause { get; set; }
        public object Payload { get; set; }

        /// <summary>
        /// A null and an empty receiver both throw ArgumentNullException, so a builder without a
        /// receiver never gets past this step.
        /// </summary>
        public ISendAlexaGatewayEvent For(string receiver, int? connectedAccountId)
        {
            if (String.IsNullOrEmpty(receiver))
                throw new ArgumentNullException(nameof(receiver));

            this.Receiver = receiver;
            this.ConnectedAccountId = connectedAccountId;

            return this;
        }

        public ISendAlexaGatewayEvent OfApplianceId(string applianceId)
        {
            this.ApplianceId = applianceId;
            return this;
        }

        /// <summary>
        /// ProactivelyReportedChangeReport needs a sequence of AlexaResponseReportProperties and
        /// throws ArgumentException otherwise; null also fails the type check. Deferred, delete and
        /// add-or-update reports store the parameter as given and ignore the cause. A doorbell
        /// press builds its payload from the cause alone and ignores the parameter.
        /// </summary>
        public ISendAlexaGatewayEvent WithPayload(AlexaEventCauseType eventCause, object payloadParameter = null)
        {
            switch (this.EventType)
            {
                // Undefined throws a plain Exception before any payload is built.
                case AlexaEventGatewayEventType.Undefined:
                    throw new Exception("Illegal EventType");
                case AlexaEventGatewayEventType.ProactivelyReportedChangeReport:
                    if (!(payloadParameter is IEnumerable<AlexaResponseReportProperties> reportProperties))
                    {
                        throw new ArgumentException(nameof(payloadParameter));
                    }

                    Payload = new AlexaChangeReportEventPayload(eventCause, reportProperties);
                    break;
                case AlexaEventGatewayEventType.DeferredChangeReport:
                case AlexaEventGatewayEventType.DeleteReport:
                case AlexaEventGatewayEventType.AddOrUpdateReport:
                    Payload = payloadParameter;
                    break;
                case AlexaEventGatewayEventType.DoorbellPressEvent:
                    Payload = new AlexaDoorbellPressEventPayload(eventCause);
                    break;
                default:
                    // Any event type not handled above is rejected here.
                    throw new ArgumentOutOfRangeException(nameof(payloadParameter));
            }

            return this;
        }

        /// <summary>
        /// Includes token of value representing the correlation token that was sent with the original ChangeReport directive.<para></para>
        /// The correlationToken is an opaque string value and case sensitive.
        /// </summary>
        public ISendAlexaGatewayEvent WithCorrellationToken(string correllationToken)
        {
            this.CorrellationToken = correllationToken;
            return this;
        }

        /// <summary>
        /// Include context in your ChangeReport if you need to ensure consistency of change reports and information about the event cause.
        /// </summary>
        public ISendAlexaGatewayEvent WithContext(object context)
        {
            switch (this.EventType)
            {
                case AlexaEventGatewayEventType.Undefined:
                    throw new Exception("Illegal EventType");
                case AlexaEventGatewayEventType.ProactivelyReportedChangeReport:
                case AlexaEventGatewayEventType.DeferredChangeReport:
                    this.EventContext = context;
                    break;
                case AlexaEventGatewayEventType.DoorbellPressEvent:
                    throw new InvalidOperationException();
                default:
                    throw new ArgumentOutOfRangeException(nameof(context));
            }

            return this;
        }
    }
}
