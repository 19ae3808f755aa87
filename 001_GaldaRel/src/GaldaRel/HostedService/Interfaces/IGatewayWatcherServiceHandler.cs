namespace GaldaRel.HostedService.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Watches the gateways of the clients (CCU ping).
/// </summary>
public interface IGatewayWatcherServiceHandler
{
    /// <summary>
    /// Pings the CCUs not pinged for a while and reports their state.
    /// </summary>
    /// <param name="cancellationToken">Stops the handling.</param>
    Task HandleCCUPing(CancellationToken cancellationToken);
}
