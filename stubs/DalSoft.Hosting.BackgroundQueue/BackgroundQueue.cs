// Stands in for the unserved NuGet package DalSoft.Hosting.BackgroundQueue:
// a queue of background work items (Func<CancellationToken, Task>) run by a hosted service.

namespace DalSoft.Hosting.BackgroundQueue;

/// <summary>
/// Queue of background work items.
/// </summary>
public class BackgroundQueue
{
    // TODO(area E): Enqueue(Func<CancellationToken, Task>) and the hosted service that runs the enqueued items
}
