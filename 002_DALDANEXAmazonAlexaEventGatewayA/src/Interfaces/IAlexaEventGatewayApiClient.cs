using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// The REST client of the Alexa Event Gateway.
/// </summary>
public interface IAlexaEventGatewayApiClient : IApiClient
{
    Task<(AlexaEventGatewayStatus InternalStatus, int RequestStatus, string RequestResponse)> SendEventAsync(AlexaEventGatewayEvent gatewayEvent, string accessToken);
}
