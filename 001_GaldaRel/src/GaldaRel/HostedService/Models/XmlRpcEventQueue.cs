/*
 * Buffers XML-RPC event documents for batch consumers and pauses normal enqueueing when dequeueing
 * keeps failing. While paused, new documents wait in a side bag. A 10-second timer ends the pause,
 * and the next enqueue first moves the waiting documents into the main queue. QueueLock serialises
 * turning the pause on in Dequeue and off in the timer handler.
 */
using System.Collections.Concurrent;
using Timer = System.Timers.Timer;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using GaldaRel.Controllers;
using GaldaRel.HostedService.Interfaces;

namespace GaldaRel.HostedService.Models;

[AutoRegisterSingleton(typeof(IXmlRpcEventQueue))]
public class XmlRpcEventQueue : BaseDiServiceLoggable, IXmlRpcEventQueue
{
    private bool ThrottleEnqueue { get; set; }
    private readonly Timer _throttleTimer;
    
    private ConcurrentQueue<EnqueuedRpcEventDocument> XmlRpcDocuments { get; } = new();
    /// <summary>
    /// Holds documents that arrive while throttled; a ConcurrentBag keeps no order, so they may
    /// reach the main queue in a different order than they came.
    /// </summary>
    private ConcurrentBag<EnqueuedRpcEventDocument> Queued { get; } = new();

    private object QueueLock { get; } = new();
    
    public XmlRpcEventQueue(IServiceProvider serviceProvider) : base(serviceProvider)
    {
        // Starts disabled; Dequeue enables it when throttling begins, and its handler disables it
        // again after the first 10-second tick.
        _throttleTimer = new Timer(TimeSpan.FromSeconds(10));
        _throttleTimer.Enabled = false;
        
        _throttleTimer.Elapsed += ThrottleTimerOnElapsed;
    }

    private void ThrottleTimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        Logger.LogWarning("===> XMLRPC: Throttle timer. Getting lock");
        lock (QueueLock)
        {
            Logger.LogWarning("===> XMLRPC: Throttle timer. Got lock");
            ThrottleEnqueue = false;
            _throttleTimer.Enabled = false;
            Logger.LogWarning($"XmlRpcEvent queue should be cleaner now. Disabled throttling enqueueing");
        }
    }

    public async Task EnqueueAsync(EnqueuedRpcEventDocument document)
    {
        if (ThrottleEnqueue)
        {
            Queued.Add(document);
            return;
        }
        // Held documents are moved in ahead of the new one, and only the new one gets an enqueue
        // time here.
        while (Queued.TryTake(out var d))
        {
            XmlRpcDocuments.Enqueue(d);
        }
        XmlRpcDocuments.Enqueue(document);
        document.R2_EnqueuedAt = DateTime.UtcNow;
        await Task.CompletedTask;
    }

    public int GetQueueCount()
    {
        return XmlRpcDocuments.Count;
    }
    
    /// <summary>
    /// Takes up to maxEntries documents and reports through available the count seen at the start;
    /// e.g. 30 queued with the default 25 returns 25 and available = 30.
    /// </summary>
    public IEnumerable<EnqueuedRpcEventDocument> Dequeue(out int available, int maxEntries = 25)
    {
        var available_ = XmlRpcDocuments.Count;
        available = available_;
        
        if (available_ == 0)
        {
            return Enumerable.Empty<EnqueuedRpcEventDocument>();
        }

        var max = int.Min(available_, maxEntries);
        var cur = max;
        var numUnqueued = 0;

        var eventDocuments = new List<EnqueuedRpcEventDocument>();

        var doNotBlock = true;
        var blocked = 0;
        while (cur > 0 & doNotBlock)
        {
            // A failed take happens when the queue holds fewer items than the count read at the
            // start; each failure waits 100 ms and counts toward throttling.
            if (XmlRpcDocuments.TryDequeue(out var rpcEvent) == false)
            {
                Logger.LogWarning("===> XMLRPC: Detected stuck");
                blocked++;
                Thread.Sleep(100);
                // automatically block enqueueing when the queue is stuck for longer than one second
                if (blocked > 10 && !ThrottleEnqueue)
                {
                    Logger.LogWarning("===> XMLRPC: XmlRpcEvent queue is stuck. Throttling enqueueing. Getting lock");
                    lock (QueueLock)
                    {
                        Logger.LogWarning("===> XMLRPC: XmlRpcEvent queue is stuck. Throttling enqueueing. Got lock");
                        ThrottleEnqueue = true;
                        _throttleTimer.Enabled = true;
                        Logger.LogWarning($"===> XMLRPC: XmlRpcEvent queue is stuck. Throttle timer enabled");
                        // Ends this batch, so the call returns what it has collected instead of
                        // waiting further.
                        doNotBlock = false;
                    }
                }
            }
            else
            {
                cur--;
                numUnqueued++;
                // A null entry ends the batch early with the documents taken so far.
                if (rpcEvent == null)
                {
                    // Theoretically this clause should never be realised
                    return eventDocuments;
                }
                rpcEvent.R3_DequeuedAt = DateTime.UtcNow;
                eventDocuments.Add(rpcEvent);
            }

        }
        
        Logger.LogTrace("Dequeued {Number} RPC Events from possible {Possible} of total {Total}", numUnqueued, max, available_);
        return eventDocuments;
    }
}
