namespace GaldaRel.HostedService.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Reports the queued CCU states to the backend.
/// </summary>
public interface IHomematicStateServiceHandler
{
    /// <summary>
    /// Sends the queued states to the backend once.
    /// </summary>
    /// <param name="cancellationToken">Stops the handling.</param>
    Task HandleHomematicStates(CancellationToken cancellationToken);
}
