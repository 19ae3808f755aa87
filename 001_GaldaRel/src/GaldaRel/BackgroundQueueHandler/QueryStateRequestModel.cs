using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using Newtonsoft.Json;

namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// A deferred Alexa ReportState request, handled in the background.
/// </summary>
public class QueryStateRequestModel
{
    /// <summary>
    /// The account (user name) of the gateway.
    /// </summary>
    public string AccountName { get; set; }

    /// <summary>
    /// The id of the connected account (skill) the state report is sent to; null for the default.
    /// </summary>
    public int? ConnectedAccountId { get; set; }

    /// <summary>
    /// The endpoint (appliance) whose state is requested.
    /// </summary>
    public string ApplianceId { get; set; }

    /// <summary>
    /// The correlation token of the ReportState directive, sent back with the StateReport.
    /// </summary>
    public string CorrellationToken { get; set; }

    /// <summary>
    /// The gateway of the account, set by the controller.
    /// </summary>
    [JsonIgnore]
    public ICcuGateway Gateway { get; set; }

    /// <summary>
    /// The requested device, set by the controller.
    /// </summary>
    [JsonIgnore]
    public AlexaSmartHomeDevice SmartHomeDevice { get; set; }
}
