/*
 * Runs a loop until cancellation that drains the queued RPC event documents batch by batch. Each
 * pass reports itself alive, dequeues a batch, stamps it, fans it out over Task.Run to one
 * background task per chunk and gathers their stats. The queue is resolved lazily on first use. A
 * failing chunk is logged and only loses its own stats; a failing pass is flagged with
 * ExceptionRun and the loop goes on. The fixed one-second pause means at most one batch per second
 * plus processing time, e.g. 6000 documents with the defaults.
 */
using System.Diagnostics;
using DALDANEX.DependencyInjection.ApplicationAlive;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.XmlRpc;
using GaldaRel.XmlRpc.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace

namespace GaldaRel.HostedService.Handler;

/// <summary>
/// Processes the queued XML-RPC/BIN-RPC event documents: each run dequeues up to <see cref="ProcessMaximumItemsAtOnce"/>
/// documents, splits them into <see cref="ProcessItemsInParallel"/> chunks, lets one <see cref="IXmlRpcMessageBackgroundTask"/>
/// per chunk process them in parallel, reports the handler alive and waits a second.
/// </summary>
[AutoRegisterSingleton(typeof(IXmlRpcMessageHandler))]
public class XmlRpcMessageHandler : BaseDiServiceLoggable, IXmlRpcMessageHandler
{
    private static readonly TimeSpan DelayAfterRun = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Values below 1 are raised to 1 by Math.Max when the queue is read.
    /// </summary>
    public int ProcessMaximumItemsAtOnce { get; set; } = 6000;

    /// <summary>
    /// Also raised to at least 1; it bounds the chunk count, which can come out lower.
    /// </summary>
    public int ProcessItemsInParallel { get; set; } = 6;

    /// <summary>
    /// Read on each pass: it gates the stats log and is handed to every background task.
    /// </summary>
    public bool StatsEnabled { get; set; }

    private IXmlRpcEventQueue EventQueue => EventQueueInitializer.Value;

    private Lazy<IXmlRpcEventQueue> EventQueueInitializer { get; }

    public XmlRpcMessageHandler(IServiceProvider serviceProvider) : base(serviceProvider)
    {
        // The queue is resolved on first access of EventQueue, not in the constructor; Lazy
        // resolves it once even if passes ever overlap.
        EventQueueInitializer = new Lazy<IXmlRpcEventQueue>(() => ServiceProvider.GetRequiredService<IXmlRpcEventQueue>());
    }

    public async Task RunProcessAsync(CancellationToken ctk)
    {
        var applicationAlive = ServiceProvider.ApplicationAlive<ApplicationAliveParts>();

        while (!ctk.IsCancellationRequested)
        {
            // Reported before the work, so a pass that hangs stops the alive reports.
            applicationAlive.ReportAlive(ApplicationAliveParts.XmlRpcMessageHandler);

            // ProcessQueuedDocumentsAsync catches its own exceptions, so the loop only ends
            // through cancellation.
            var stats = await ProcessQueuedDocumentsAsync();
            if (StatsEnabled && !stats.EmptyRun)
            {
                Logger.LogInformation("XmlRpc message handler stats: {Stats}", JsonConvert.SerializeObject(stats));
            }

            // On cancellation Task.Delay throws TaskCanceledException, which ends the method
            // instead of the while check.
            await Task.Delay(DelayAfterRun, ctk);
        }
    }

    private async Task<MultiXmlEventProcessStats> ProcessQueuedDocumentsAsync()
    {
        var stats = new MultiXmlEventProcessStats();
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // The dequeued count is discarded; the queue length is read again at the end.
            var documents = EventQueue.Dequeue(out _, Math.Max(1, ProcessMaximumItemsAtOnce)).ToArray();
            stats.DequeueEventsMilliseconds = (int)stopwatch.ElapsedMilliseconds;
            stats.TotalNumberOfEvents = documents.Length;

            if (documents.Length == 0)
            {
                stats.EmptyRun = true;
                return stats;
            }

            // Ceiling keeps every document in a chunk: 6000 documents over 6 give chunks of 1000;
            // 13 over 6 give size 3 and 5 chunks (3,3,3,3,1).
            var chunkSize = (int)Math.Ceiling(documents.Length / (double)Math.Max(1, ProcessItemsInParallel));
            var chunks = documents.Chunk(chunkSize).ToList();
            var chunkedAt = DateTime.UtcNow;
            // All documents of the batch get the same UTC timestamp before any chunk starts.
            documents.ToList().ForEach(d => d.R4_ChunkedAt = chunkedAt);

            stopwatch.Restart();
            // The Select is lazy; the tasks start when Task.WhenAll enumerates them.
            var runs = chunks.Select(chunk => Task.Run(() => ProcessChunkAsync(chunk)));
            // Failed chunks return null and are left out of the stats.
            stats.ParallelProcessStats = (await Task.WhenAll(runs)).Where(s => s != null).ToArray();
            stats.HandleEventsMilliseconds = (int)stopwatch.ElapsedMilliseconds;
        }
        catch (Exception e)
        {
            stats.ExceptionRun = true;
            Logger.LogError(e, "Processing of the queued xml rpc events failed");
        }

        // Empty passes return earlier, so their RemainingInQueue keeps its default.
        stats.RemainingInQueue = EventQueue.GetQueueCount();
        return stats;
    }

    private async Task<XmlEventProcessStats> ProcessChunkAsync(EnqueuedRpcEventDocument[] chunk)
    {
        try
        {
            // Resolved for each chunk, so each parallel run gets whatever instance the container
            // gives per request.
            var backgroundTask = ServiceProvider.GetRequiredService<IXmlRpcMessageBackgroundTask>();
            return await backgroundTask.Run(chunk, StatsEnabled);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Processing of {Count} xml rpc event documents failed", chunk.Length);
            // Null marks the failure for the caller, which filters it out.
            return null;
        }
    }
}
