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

    // TODO(area A): names used by 001 callers for a proactive change report
    ChangeReport = ProactivelyReportedChangeReport,
    ProactiveState = ProactivelyReportedChangeReport
}
