namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// Creates the handlers of deferred Alexa ReportState requests.
/// </summary>
public interface IHomematicQueryStateHandlerFactory
{
    // TODO(area G): members (see the callers)
}
