// Stands in for the unserved NuGet package DalSoft.Hosting.BackgroundQueue: the hosted service running the queued work items.

using Microsoft.Extensions.Hosting;

namespace DalSoft.Hosting.BackgroundQueue;

/// <summary>
/// Hosted service that picks up the work items of the <see cref="BackgroundQueue"/> and runs them.
/// </summary>
public class BackgroundQueueService : BackgroundService
{
    private readonly BackgroundQueue _backgroundQueue;

    public BackgroundQueueService(BackgroundQueue backgroundQueue)
    {
        _backgroundQueue = backgroundQueue;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!_backgroundQueue.TryStartNext(stoppingToken))
            {
                await Task.Delay(BackgroundQueue.MillisecondsToWaitBeforePickingUpTask, stoppingToken);
            }
        }
    }
}
