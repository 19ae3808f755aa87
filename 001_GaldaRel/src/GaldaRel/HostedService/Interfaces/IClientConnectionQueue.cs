namespace GaldaRel.HostedService.Interfaces;

using System.Collections.Generic;
using GaldaRel.HostedService.Enums;

/// <summary>
/// Queue of the triggers to update the VPN client inventory.
/// </summary>
public interface IClientConnectionQueue
{
    /// <summary>
    /// Queues a trigger.
    /// </summary>
    /// <param name="actionCommand">The trigger.</param>
    void Enqueue(ClientConnectionCommand actionCommand);

    /// <summary>
    /// Takes queued triggers.
    /// </summary>
    /// <param name="entries">The triggers taken (empty if none).</param>
    /// <param name="limitEntries">The most triggers to take (default 25).</param>
    /// <returns>The number of triggers still queued.</returns>
    int TryDequeue(out ICollection<ClientConnectionCommand> entries, int? limitEntries = default);
}
