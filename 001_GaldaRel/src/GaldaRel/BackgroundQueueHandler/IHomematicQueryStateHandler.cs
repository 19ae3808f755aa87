using System.Threading.Tasks;

namespace GaldaRel.BackgroundQueueHandler;

/// <summary>
/// Handles one deferred Alexa ReportState request.
/// </summary>
public interface IHomematicQueryStateHandler
{
    /// <summary>
    /// Sets the request to handle.
    /// </summary>
    IHomematicQueryStateHandler Prepare(QueryStateRequestModel model);

    /// <summary>
    /// Reads the state of the device and sends it as StateReport with the correlation token to the Alexa Event Gateway.
    /// </summary>
    Task HandleQueryStateRequestAsync();
}
