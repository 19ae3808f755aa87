/*
 * Holds pairs of client action and VPN client in a thread-safe FIFO queue: producers append single
 * pairs with Enqueue, and a consumer drains them in batches with Dequeue, which hands back a new
 * list on each call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.HConnect.Backend.ApiClient;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.HConnect.Backend.ApiClient.Models;

namespace GaldaRel.HostedService.Models
{
    [AutoRegisterSingleton(typeof(IClientActionQueue))]
    public class ClientActionQueue : IClientActionQueue 
    {
        private System.Collections.Concurrent.ConcurrentQueue<ValueTuple<ClientAction, VpnClient>> StateChanges { get; } = new ConcurrentQueue<ValueTuple<ClientAction, VpnClient>>();

        public void Enqueue(ClientAction clientAction, VpnClient vpnClient)
        {
            StateChanges.Enqueue((clientAction, vpnClient));
        }

        public bool Dequeue(out ICollection<ValueTuple<ClientAction, VpnClient>>? entries, int? limitEntries = default)
        {
            // An empty queue yields null entries and false; a batch that ends up empty, for
            // example with a limit of zero, yields an empty list and false.
            if (StateChanges.IsEmpty)
            {
                entries = null;
                return false;
            }
            entries = new List<ValueTuple<ClientAction, VpnClient>>();

            var takeEntries = limitEntries ?? 25;
            while (takeEntries > 0 && StateChanges.TryDequeue(out var entry))
            {
                takeEntries--;
                entries.Add(entry);
            }

            return entries.Any();
        }
    }
}
