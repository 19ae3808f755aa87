namespace GaldaRel.Models.ClientLog;

using GaldaRel.NetConfig;

/// <summary>
/// Writes entries of one category and event type to the client log of one client.
/// </summary>
public interface IGaldaRelClientLogger
{
    /// <summary>
    /// Writes an entry, if the client log of the client is enabled.
    /// </summary>
    /// <param name="eventAction">The action of the entry.</param>
    /// <param name="message">The message.</param>
    void Log(LogEntryActionTypeEnum eventAction, string message);
}
