namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

/// <summary>
/// The log of the events sent to the Alexa Event Gateway for one device.
/// </summary>
public class AlexaEventGatewayEventLogDetailModel
{
    /// <summary>
    /// The appliance id of the device.
    /// </summary>
    public string ApplianceId { get; set; }

    /// <summary>
    /// The friendly name of the device.
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// The friendly description of the device.
    /// </summary>
    public string FriendlyDescription { get; set; }

    /// <summary>
    /// The result of the event that carried the device (an <see cref="Enumerations.AlexaEventGatewayStatus"/> name).
    /// </summary>
    public string SendEventResult { get; set; }

    /// <summary>
    /// The sort order of the result: 0 accepted, 1 failed, 2 no endpoints.
    /// </summary>
    public int SortOrder { get; set; }
}
