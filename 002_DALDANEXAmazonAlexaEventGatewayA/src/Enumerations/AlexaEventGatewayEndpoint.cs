namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// The endpoints of the Alexa Event Gateway api client.
/// </summary>
public enum AlexaEventGatewayEndpoint
{
    Event
}
