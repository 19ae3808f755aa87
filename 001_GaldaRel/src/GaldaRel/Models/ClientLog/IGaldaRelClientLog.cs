namespace GaldaRel.Models.ClientLog;

using System.Collections.Generic;
using GaldaRel.NetConfig;

/// <summary>
/// The client log: log entries kept per client for the portal.
/// </summary>
public interface IGaldaRelClientLog
{
    /// <summary>
    /// Creates a logger writing entries of one category and event type to the client log of a client.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <param name="category">The category of the entries.</param>
    /// <param name="eventType">The event type of the entries.</param>
    /// <returns>The logger; it writes only while the client log of the client is enabled.</returns>
    IGaldaRelClientLogger CreateClientLogger(string username, LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType);

    /// <summary>
    /// Disables the client logs enabled for more than an hour.
    /// </summary>
    void Cleanup();

    /// <summary>
    /// Enables the client log of a client.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    void EnableClientLog(string username);

    /// <summary>
    /// Disables the client log of a client and drops its entries.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    void DisableClientLog(string username);

    /// <summary>
    /// Adds an entry to the client log of a client, if it is enabled.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <param name="category">The category of the entry.</param>
    /// <param name="eventType">The event type of the entry.</param>
    /// <param name="eventAction">The action of the entry.</param>
    /// <param name="message">The message.</param>
    void Add(string username, LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType, LogEntryActionTypeEnum eventAction, string message);

    /// <summary>
    /// Takes all entries of the client log of a client.
    /// </summary>
    /// <param name="username">The name of the client.</param>
    /// <returns>The entries taken.</returns>
    IEnumerable<GaldaRelClientLogEntry> Flush(string username);
}
