namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// What made the gateway send events to the Alexa Event Gateway (reported with the event logs).
/// </summary>
public enum AlexaGatewayEventSource
{
    /// <summary>
    /// A request to expose the devices of the gateway to Alexa (AddOrUpdateReport events).
    /// </summary>
    ExposeDevicesRequest
}
