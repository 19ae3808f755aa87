namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// What made the gateway send events to the Alexa Event Gateway (reported with the event logs).
/// </summary>
public enum AlexaGatewayEventSource
{
    // TODO(area A): members and values beyond those the callers use
    ExposeDevicesRequest
}
