using GaldaRel.Controllers;

namespace GaldaRel.HostedService.Interfaces;

/// <summary>
/// Queue of the XML-RPC/BIN-RPC event documents received from the CCUs.
/// </summary>
public interface IXmlRpcEventQueue
{
    /// <summary>
    /// Enqueues a received document.
    /// </summary>
    Task EnqueueAsync(EnqueuedRpcEventDocument document);

    /// <summary>
    /// Gets the number of queued documents.
    /// </summary>
    int GetQueueCount();

    /// <summary>
    /// Dequeues up to <paramref name="maxEntries"/> documents; <paramref name="available"/> is the number queued before.
    /// </summary>
    IEnumerable<EnqueuedRpcEventDocument> Dequeue(out int available, int maxEntries = 25);
}
