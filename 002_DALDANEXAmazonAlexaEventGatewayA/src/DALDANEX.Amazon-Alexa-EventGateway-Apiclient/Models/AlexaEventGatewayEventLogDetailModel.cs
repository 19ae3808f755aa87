namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

/// <summary>
/// The log of the events sent to the Alexa Event Gateway for one device.
/// </summary>
public class AlexaEventGatewayEventLogDetailModel
{
    // TODO(area A): members and implementation (see the callers)
}
