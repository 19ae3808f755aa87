/*
 * Queues HomematicStatusItem values built from a username and a status, logging each one at trace
 * level, and hands them out through a lazy iterator.
 */
using DALDANEX.HConnect.Backend.ApiClient;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.DependencyInjection.Attributes;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GaldaRel.HostedService.Interfaces;

namespace GaldaRel.HostedService.Models
{
    [AutoRegisterSingleton(typeof(IHomematicStateQueue))]
    public class HomematicStateQueue : IHomematicStateQueue
    {
        private ConcurrentQueue<HomematicStatusItem> HomematicStates { get; } = new ConcurrentQueue<HomematicStatusItem>();
        private ILogger Logger { get; }

        public HomematicStateQueue(IServiceProvider serviceProvider)
        {
            Logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
        }

        public void Enqueue(string username, HomematicStatusEnum homematicState) 
        {
            Logger.LogTrace("ClientState: {Username}/{State} ===> QUEUE", username, homematicState);
            HomematicStates.Enqueue(HomematicStatusItem.Create(username, homematicState));
        }

        /// <summary>
        /// As an iterator, nothing is checked or removed until the caller enumerates; each step
        /// dequeues one item, and stopping early leaves the rest queued.
        /// </summary>
        public IEnumerable<HomematicStatusItem> Dequeue(int? limitEntries = default)
        {
            if (HomematicStates.IsEmpty)
                yield break;

            var takeEntries = limitEntries ?? 25;
            // The post-decrement test lets exactly the limit through: with 25, the values 25 down
            // to 1 pass and the 26th test fails.
            while (takeEntries-- > 0 && HomematicStates.TryDequeue(out var entry))
            {
                yield return entry;
            }
        }
    }
}
