namespace GaldaRel.HostedService.Interfaces;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Runs the queued device discoveries.
/// </summary>
public interface IDeviceDiscoveryServiceHandler
{
    /// <summary>
    /// Runs the queued device discoveries until the service stops.
    /// </summary>
    /// <param name="ctk">Stops the handling.</param>
    Task HandleDeviceDiscoveries(CancellationToken ctk);
}
