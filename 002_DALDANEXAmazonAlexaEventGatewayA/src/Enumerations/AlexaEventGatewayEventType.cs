namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// The kinds of events sent to the Alexa Event Gateway.
/// </summary>
public enum AlexaEventGatewayEventType
{
    Undefined,
    ProactivelyReportedChangeReport,
    DeferredChangeReport,
    DoorbellPressEvent,
    DeleteReport,
    AddOrUpdateReport,

    // the names 001 uses for a proactively reported change report
    ChangeReport = ProactivelyReportedChangeReport,
    ProactiveState = ProactivelyReportedChangeReport
}
