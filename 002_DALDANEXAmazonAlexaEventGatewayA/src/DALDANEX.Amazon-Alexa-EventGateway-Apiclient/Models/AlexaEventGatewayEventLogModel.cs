namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

/// <summary>
/// The log of the events sent to the Alexa Event Gateway for one event source, reported to the backend.
/// </summary>
public class AlexaEventGatewayEventLogModel
{
    // TODO(area A): members and implementation (see the callers)
}
