// Stands in for the unserved NuGet package DalSoft.Hosting.BackgroundQueue:
// a queue of background work items (Func<CancellationToken, Task>) run by a hosted service.

using System.Collections.Concurrent;

namespace DalSoft.Hosting.BackgroundQueue;

/// <summary>
/// Queue of background work items, run by <see cref="BackgroundQueueService"/>.
/// </summary>
public class BackgroundQueue
{
    private readonly ConcurrentQueue<Func<CancellationToken, Task>> _taskQueue = new();
    private readonly Action<Exception> _onException;
    private int _concurrentCount;

    internal int MaxConcurrentCount { get; }

    internal int MillisecondsToWaitBeforePickingUpTask { get; }

    public BackgroundQueue(Action<Exception> onException, int maxConcurrentCount, int millisecondsToWaitBeforePickingUpTask)
    {
        if (maxConcurrentCount < 1) throw new ArgumentException("maxConcurrentCount must be at least 1", nameof(maxConcurrentCount));
        if (millisecondsToWaitBeforePickingUpTask < 10) throw new ArgumentException("millisecondsToWaitBeforePickingUpTask cannot be < 10", nameof(millisecondsToWaitBeforePickingUpTask));

        _onException = onException ?? (_ => { });
        MaxConcurrentCount = maxConcurrentCount;
        MillisecondsToWaitBeforePickingUpTask = millisecondsToWaitBeforePickingUpTask;
    }

    /// <summary>
    /// Enqueues a work item; it runs in the background with the application's stopping token.
    /// </summary>
    public void Enqueue(Func<CancellationToken, Task> task)
    {
        _taskQueue.Enqueue(task ?? throw new ArgumentNullException(nameof(task)));
    }

    /// <summary>
    /// Starts the next queued work item unless <see cref="MaxConcurrentCount"/> items are running; false when nothing was started.
    /// </summary>
    internal bool TryStartNext(CancellationToken cancellationToken)
    {
        if (Volatile.Read(ref _concurrentCount) >= MaxConcurrentCount || !_taskQueue.TryDequeue(out var task))
        {
            return false;
        }

        Interlocked.Increment(ref _concurrentCount);
        _ = Task.Run(async () =>
        {
            try
            {
                await task(cancellationToken);
            }
            catch (Exception e)
            {
                _onException(e);
            }
            finally
            {
                Interlocked.Decrement(ref _concurrentCount);
            }
        }, CancellationToken.None);

        return true;
    }
}
