// Stands in for the unserved NuGet package DalSoft.Hosting.BackgroundQueue:
// a queue of background work items (Func<CancellationToken, Task>) run by a hosted service.

using System.Collections.Concurrent;

namespace DalSoft.Hosting.BackgroundQueue;

/// <summary>
/// Queue of background work items, run by <see cref="BackgroundQueueService"/>.
/// </summary>
public class BackgroundQueue
{
    /// <summary>
    /// The wait before looking again when nothing can be started (the package's default).
    /// </summary>
    internal const int MillisecondsToWaitBeforePickingUpTask = 1000;

    private readonly ConcurrentQueue<Func<CancellationToken, Task>> _taskQueue = new();
    private readonly Action<Exception> _onException;
    private readonly int _maxConcurrentCount;
    private int _concurrentCount;

    public BackgroundQueue(Action<Exception> onException, int maxConcurrentCount)
    {
        _onException = onException;
        _maxConcurrentCount = maxConcurrentCount;
    }

    /// <summary>
    /// Enqueues a work item; it runs in the background with the application's stopping token.
    /// </summary>
    public void Enqueue(Func<CancellationToken, Task> task) => _taskQueue.Enqueue(task);

    /// <summary>
    /// Starts the next queued work item unless the maximum number of items are running; false when nothing was started.
    /// </summary>
    internal bool TryStartNext(CancellationToken cancellationToken)
    {
        if (Volatile.Read(ref _concurrentCount) >= _maxConcurrentCount || !_taskQueue.TryDequeue(out var task))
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
