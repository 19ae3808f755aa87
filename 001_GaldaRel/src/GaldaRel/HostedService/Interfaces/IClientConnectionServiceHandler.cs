namespace GaldaRel.HostedService.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Updates the VPN client inventory on the queued triggers.
/// </summary>
public interface IClientConnectionServiceHandler
{
    /// <summary>
    /// Handles the queued triggers until the service stops (router mode only).
    /// </summary>
    /// <param name="ctk">Stops the handling.</param>
    Task HandleClientConnectionsAsync(CancellationToken ctk);
}
