/*
 * Describes an event for the Alexa Event Gateway. Its read-only properties are set through fluent
 * methods that each return an ISendAlexaGatewayEvent, so calls chain; EventType is the only
 * property with a setter.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using GaldaRel.Models.Controller;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// An event to send to the Alexa Event Gateway, built fluently.
/// </summary>
public interface ISendAlexaGatewayEvent
{
    string ApplianceId { get; }
    string CorrellationToken { get; }
    string Receiver { get; }
    int? ConnectedAccountId { get; }
    AlexaEventGatewayEventType EventType { get; set; }
    object EventContext { get; }
    object Payload { get; }

    /// <summary>
    /// The connected account id is optional and defaults to null.
    /// </summary>
    ISendAlexaGatewayEvent For(string receiver, int? connectedAccountId = null);

    ISendAlexaGatewayEvent OfApplianceId(string applianceId);

    /// <summary>
    /// Sets the payload from an event cause plus an optional parameter object.
    /// </summary>
    ISendAlexaGatewayEvent WithPayload(AlexaEventCauseType eventCause, object payloadParameter = null);

    ISendAlexaGatewayEvent WithCorrellationToken(string correllationToken);

    ISendAlexaGatewayEvent WithContext(object context);
}
