namespace GaldaRel.HostedService.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs the queued client actions.
/// </summary>
public interface IClientActionServiceHandler
{
    /// <summary>
    /// Dequeues and runs the client actions (initialize, remove) until the service stops.
    /// </summary>
    /// <param name="ctk">Stops the handling.</param>
    Task HandleClientActionsAsync(CancellationToken ctk);

    /// <summary>
    /// Tells whether the client was initialized too often during the last hours.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <returns>True if the limits of initializations have been exceeded during the last two hours.</returns>
    bool HasInitializeLimitsExceeded(string username);
}
