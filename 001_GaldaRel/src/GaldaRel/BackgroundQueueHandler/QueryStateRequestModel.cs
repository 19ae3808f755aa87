namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// A deferred Alexa ReportState request, handled in the background.
/// </summary>
public class QueryStateRequestModel
{
    // TODO(area G): members and implementation (see the callers)
}
