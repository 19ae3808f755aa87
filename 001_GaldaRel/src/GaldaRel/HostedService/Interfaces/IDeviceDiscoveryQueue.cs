namespace GaldaRel.HostedService.Interfaces;

using System.Collections.Generic;
using GaldaRel.Homematic.Api;

/// <summary>
/// Queue of the device discoveries to run for the clients.
/// </summary>
public interface IDeviceDiscoveryQueue
{
    /// <summary>
    /// Gets the number of queued device discoveries.
    /// </summary>
    int Pending { get; }

    /// <summary>
    /// Queues a device discovery.
    /// </summary>
    /// <param name="account">The name of the client.</param>
    /// <param name="gateway">The gateway of the client.</param>
    /// <param name="reEnqueuedWithFailure">True if queued again after a failed discovery.</param>
    void Enqueue(string account, ICcuGateway? gateway, bool reEnqueuedWithFailure = false);

    /// <summary>
    /// Tells whether a device discovery of the client is queued.
    /// </summary>
    /// <param name="account">The name of the client (case-insensitive).</param>
    bool Contains(string account);

    /// <summary>
    /// Takes queued device discoveries whose gateway was not dequeued during the last two minutes.
    /// </summary>
    /// <param name="entries">The device discoveries taken, or null.</param>
    /// <param name="limitEntries">The most entries to take (default 25).</param>
    /// <returns>True if entries were taken.</returns>
    bool Dequeue(out ICollection<(string username, ICcuGateway? gateway)>? entries, int? limitEntries = default);
}
