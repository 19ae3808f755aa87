/*
 * Buffers client connection commands in a thread-safe FIFO queue, with TryDequeue draining them in
 * batches of at most the given limit, or 25 if none is given.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using GaldaRel.HostedService.Enums;
using GaldaRel.HostedService.Interfaces;
using DALDANEX.DependencyInjection.Attributes;

namespace GaldaRel.HostedService.Models
{
    [AutoRegisterSingleton(typeof(IClientConnectionQueue))]
    public class ClientConnectionQueue : IClientConnectionQueue
    {
        private ConcurrentQueue<ClientConnectionCommand> ActionCommands { get; } = new ();

        public void Enqueue(ClientConnectionCommand actionCommand)
        {
            ActionCommands.Enqueue(actionCommand);
        }

        public int TryDequeue(out ICollection<ClientConnectionCommand> entries, int? limitEntries = default)
        {
            // Here entries is never null; an empty queue gives an empty list and 0.
            if(ActionCommands.IsEmpty)
            {
                entries = new List<ClientConnectionCommand>();
                return 0;
            }

            entries = new List<ClientConnectionCommand>();
            var takeEntries = limitEntries ?? 25;
            while (takeEntries > 0 && ActionCommands.TryDequeue(out var entry))
            {
                takeEntries--;
                entries.Add(entry);
            }

            // The result is the count still queued after this batch, not the count taken; 30
            // queued with the default limit gives 25 entries and a result of 5.
            return ActionCommands.Count;
        }
    }
}
