namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// Creates the handlers of deferred Alexa ReportState requests.
/// </summary>
public interface IHomematicQueryStateHandlerFactory
{
    /// <summary>
    /// Creates a new handler.
    /// </summary>
    IHomematicQueryStateHandler Create();
}
