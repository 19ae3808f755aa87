/*
 * Lazily drains a concurrent queue, yielding each item TryDequeue returns until it reports the
 * queue empty.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GaldaRel.NetConfig
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueExisting<T>(this ConcurrentQueue<T> queue)
        {
            T item;
            while (queue.TryDequeue(out item))
                yield return item;
        }
    }
}
