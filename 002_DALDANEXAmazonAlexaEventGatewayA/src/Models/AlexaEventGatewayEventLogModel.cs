namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

/// <summary>
/// The log of the events sent to the Alexa Event Gateway for one event source, reported to the backend.
/// </summary>
public class AlexaEventGatewayEventLogModel
{
    /// <summary>
    /// The time (UTC) the log was written.
    /// </summary>
    public DateTime LogTimestamp { get; set; }

    /// <summary>
    /// The user the events were sent for.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// The connected account of the user the events were sent for.
    /// </summary>
    public int ConnectedAccountId { get; set; }

    /// <summary>
    /// The kind of event source (an <see cref="Enumerations.AlexaGatewayEventSource"/> name).
    /// </summary>
    public string LogType { get; set; }

    /// <summary>
    /// The description of the event source given by the requester.
    /// </summary>
    public string EventSourceDescription { get; set; }

    /// <summary>
    /// The result of the events per device.
    /// </summary>
    public List<AlexaEventGatewayEventLogDetailModel> Details { get; set; } = new();
}
