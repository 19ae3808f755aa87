namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Processes the queued XML-RPC/BIN-RPC event documents.
/// </summary>
public interface IXmlRpcMessageHandler
{
    /// <summary>
    /// The maximum number of documents dequeued and processed in one run.
    /// </summary>
    int ProcessMaximumItemsAtOnce { get; set; }

    /// <summary>
    /// The number of tasks processing the documents of one run in parallel.
    /// </summary>
    int ProcessItemsInParallel { get; set; }

    /// <summary>
    /// Logs the runtime statistics of each run.
    /// </summary>
    bool StatsEnabled { get; set; }

    /// <summary>
    /// Processes the queued documents until <paramref name="ctk"/> is cancelled.
    /// </summary>
    Task RunProcessAsync(CancellationToken ctk);
}
