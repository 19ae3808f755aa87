/*
 * Queues device discovery jobs as pairs of an account and an optional CCU gateway, and keeps a
 * lower-cased account index so Contains can answer without scanning the queue. Dequeue hands out
 * batches but holds back any gateway dequeued less than two minutes ago, putting it back at the
 * tail. Enqueue with the failure flag stamps that time, so a retried gateway waits out the same
 * pause.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Homematic.Api;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.DependencyInjection.Attributes;

namespace GaldaRel.HostedService.Models
{
    [AutoRegisterSingleton(typeof(IDeviceDiscoveryQueue))]
    public class DeviceDiscoveryQueue : IDeviceDiscoveryQueue
    {
        private ConcurrentQueue<(string account, ICcuGateway? gateway)> DeviceDiscoveries { get; } = new ConcurrentQueue<(string account, ICcuGateway? gateway)>();
        private ConcurrentDictionary<string, string> DeviceDiscoveryAccounts { get; } = new ConcurrentDictionary<string, string>();

        public int Pending => DeviceDiscoveries.Count;
        public void Enqueue(string account, ICcuGateway? gateway, bool reEnqueuedWithFailure = false)
        {
            if(reEnqueuedWithFailure && gateway != null)
                gateway.LastDequeuedAt = DateTime.UtcNow;
            
            DeviceDiscoveries.Enqueue((account, gateway));
            // The index key is lower-cased, so Contains matches accounts regardless of case.
            DeviceDiscoveryAccounts.AddOrUpdate(account.ToLower(), account, (_, _) => account);
        }

        public bool Contains(string account) => DeviceDiscoveryAccounts.ContainsKey(account.ToLower());

        public bool Dequeue(out ICollection<(string username, ICcuGateway? gateway)>? entries, int? limitEntries = default)
        {
            if (DeviceDiscoveries.IsEmpty)
            {
                entries = null;
                return false;
            }

            var reEnqueue = new List<(string username, ICcuGateway? gateway)>();

            entries = new List<(string username, ICcuGateway? gateway)>();
            var takeEntries = limitEntries ?? 25;
            while (takeEntries > 0 && DeviceDiscoveries.TryDequeue(out var entry))
            {
                // A null gateway counts as never dequeued and is always taken. Example: stamped at
                // 10:00, a check at 10:01:30 defers the entry, and a check after 10:02 takes it.
                if ((entry.gateway?.LastDequeuedAt ?? DateTime.MinValue).AddMinutes(2) >= DateTime.UtcNow)
                {
                    reEnqueue.Add(entry);
                    continue;
                }

                DeviceDiscoveryAccounts.TryRemove(entry.account.ToLower(), out _);
                if (entry.gateway != null) entry.gateway.LastDequeuedAt = DateTime.UtcNow;
                
                entries.Add(entry);
                takeEntries--;
            }

            // Deferred entries go back only after the loop, so one call never meets them twice and
            // they don't count toward the limit; their index key stays, so Contains still reports
            // them.
            foreach (var entry in reEnqueue)
                DeviceDiscoveries.Enqueue(entry);
            
            return entries.Any();
        }
    }
}
