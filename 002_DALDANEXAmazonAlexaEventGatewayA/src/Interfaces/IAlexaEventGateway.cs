/*
 * Contract for sending events to the Alexa Event Gateway, optionally within a request scope, and
 * for listing the connected account ids of an event receiver.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.Amazon.Alexa.Models.Events;
using GaldaRel.Models.AlexaSmartHome;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// Sends events to the Alexa Event Gateway.
/// </summary>
public interface IAlexaEventGateway
{
    SmartHomeRequestScope GetRequestScope();

    /// <summary>
    /// Only the event argument is required; every other parameter has a default.
    /// </summary>
    Task<AlexaEventGatewayResult> SendEventAsync(bool collectErrorsOnly, ISendAlexaGatewayEvent alexaEvent, SmartHomeRequestScope withRequestScope = null, bool logNoTokenAvailable = false, Guid? exposeLogsSourceId = null, ICollection<AlexaSmartHomeEndpoint> exposeDevicesSource = null);

    IEnumerable<int> ConnectedAccountIdsOfEventReceiver(string receiver);
}
