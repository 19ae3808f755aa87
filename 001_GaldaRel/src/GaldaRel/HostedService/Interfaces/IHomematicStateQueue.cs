namespace GaldaRel.HostedService.Interfaces;

using System.Collections.Generic;
using DALDANEX.HConnect.Backend.ApiClient;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// Queue of the CCU states to report to the backend.
/// </summary>
public interface IHomematicStateQueue
{
    /// <summary>
    /// Queues a state of a client's CCU.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <param name="homematicState">The state.</param>
    void Enqueue(string username, HomematicStatusEnum homematicState);

    /// <summary>
    /// Takes queued states.
    /// </summary>
    /// <param name="breakAfterMilliseconds">The most states to take (default 25); the name is the one the caller uses.</param>
    /// <returns>The states taken.</returns>
    IEnumerable<HomematicStatusItem> Dequeue(int? breakAfterMilliseconds = default);
}
