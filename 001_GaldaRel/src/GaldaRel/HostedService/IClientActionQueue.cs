namespace GaldaRel.HostedService;

using System.Collections.Generic;
using DALDANEX.HConnect.Backend.ApiClient.Models;

/// <summary>
/// Queue of the actions (initialize, remove) on VPN clients.
/// </summary>
public interface IClientActionQueue
{
    /// <summary>
    /// Queues an action on a VPN client.
    /// </summary>
    /// <param name="clientAction">The action.</param>
    /// <param name="vpnClient">The VPN client.</param>
    void Enqueue(ClientAction clientAction, VpnClient vpnClient);

    /// <summary>
    /// Takes queued actions.
    /// </summary>
    /// <param name="entries">The actions taken, or null.</param>
    /// <param name="limitEntries">The most actions to take (default 25).</param>
    /// <returns>True if actions were taken.</returns>
    bool Dequeue(out ICollection<(ClientAction, VpnClient)>? entries, int? limitEntries = default);
}
