/*
 * Keeps per-user in-memory log buffers that are filled only while logging is switched on for that
 * user. EnableClientLog turns a user on. Add then appends entries to that user's FIFO queue,
 * creating it on first use, and Flush drains the queue and returns its contents. DisableClientLog
 * turns the user off and discards the queue. Cleanup disables users whose timestamp in CreatedAt
 * is 60 or more minutes old. All three maps are concurrent dictionaries keyed by username and are
 * shared by the singleton across threads.
 */
using System.Collections.Concurrent;
using System.Linq;

using GaldaRel.NetConfig;

using DALDANEX.DependencyInjection.Attributes;

#nullable enable

namespace GaldaRel.Models.ClientLog;

[AutoRegisterSingleton(typeof(IGaldaRelClientLog))]
public class GaldaRelClientLog : IGaldaRelClientLog
{
    #region Properties

    /// <summary>
    /// Item2 is the user's queue; every tuple created here has Item1 set to true.
    /// </summary>
    private ConcurrentDictionary<string, Tuple<bool, BlockingCollection<GaldaRelClientLogEntry>>> ClientLogs { get; }

    /// <summary>
    /// Set on enable and again when a user's queue is first created; Cleanup measures the 60-minute
    /// expiry from this time.
    /// </summary>
    private ConcurrentDictionary<string, DateTime> CreatedAt { get; }

    /// <summary>
    /// A disabled user keeps an entry with false rather than being removed, so both missing and
    /// false mean off.
    /// </summary>
    private ConcurrentDictionary<string, bool> EnabledLogs { get; }

    #endregion

    #region Constructor

    public GaldaRelClientLog()
    {
        ClientLogs = new ConcurrentDictionary<string, Tuple<bool, BlockingCollection<GaldaRelClientLogEntry>>>();
        CreatedAt = new ConcurrentDictionary<string, DateTime>();
        EnabledLogs = new ConcurrentDictionary<string, bool>();
    }

    #endregion

    #region PrivateImplementation

    /// <summary>
    /// A BlockingCollection over a ConcurrentQueue gives first-in, first-out order with no capacity
    /// limit.
    /// </summary>
    private static Tuple<bool, BlockingCollection<GaldaRelClientLogEntry>> CreateUserClientLogQueue()
    {
        BlockingCollection<GaldaRelClientLogEntry> newLog = new BlockingCollection<GaldaRelClientLogEntry>(new ConcurrentQueue<GaldaRelClientLogEntry>());
        return new Tuple<bool, BlockingCollection<GaldaRelClientLogEntry>>(true, newLog);
    }

    #endregion

    #region Interface IGaldaRelClientLog

    public IGaldaRelClientLogger CreateClientLogger(string username, LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType)
    {
        // The enabled state is copied into the logger once, so a logger created before
        // EnableClientLog never forwards entries, even after logging is turned on.
        bool asEnabledLogger = EnabledLogs.TryGetValue(username, out bool enabled) && enabled == true;
        return new GaldaRelClientLogger(this, category, eventType, username, asEnabledLogger);
    }

    public void Cleanup()
    {
        // Cleanup of client logs where enable time is expired
        foreach (var userClaEntryToRemove in CreatedAt.Where(ca => (ca.Value.AddMinutes(60)) <= DateTime.Now))
        {
            // A user whose time ran out is set to false and loses any unflushed entries.
            DisableClientLog(userClaEntryToRemove.Key);
        }
    }

    public void EnableClientLog(string username)
    {
        EnabledLogs.AddOrUpdate(username, true, (s, b) => true);
        // Re-enabling restarts the 60-minute window but keeps entries already queued.
        CreatedAt.AddOrUpdate(username, DateTime.Now, (s, time) => DateTime.Now);
    }

    public void DisableClientLog(string username)
    {
        // Stores an explicit false instead of removing the key, then drops the queue and
        // timestamp.
        EnabledLogs.AddOrUpdate(username, false, (s, b) => false);
        ClientLogs.TryRemove(username, out _);
        CreatedAt.TryRemove(username, out _);
    }

    public void Add(string username, LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType, LogEntryActionTypeEnum eventAction, string message)
    {
        // Checked again here, so loggers that were enabled stop writing once the user is disabled.
        if (!EnabledLogs.TryGetValue(username, out bool isEnabled) || isEnabled == false)
        {
            return; // not logging enabled?
        }

        // A new queue is built on every call, and GetOrAdd keeps any queue already stored.
        // ReferenceEquals therefore tells whether this call inserted the queue, and only then is
        // CreatedAt refreshed. For example, enabling and then logging 10 minutes later restarts
        // the expiry window from the first entry.
        var createdQueue = CreateUserClientLogQueue();
        var storedQueue = ClientLogs.GetOrAdd(username, createdQueue);
        var (newEntry, queue) = (ReferenceEquals(storedQueue, createdQueue), storedQueue.Item2);
        if (newEntry == true)
        {
            CreatedAt.AddOrUpdate(username, DateTime.Now, (s, time) => DateTime.Now);
        }

        GaldaRelClientLogEntry logEntry = new GaldaRelClientLogEntry(category, eventType, eventAction, message);
        queue.Add(logEntry);
    }

    public IEnumerable<GaldaRelClientLogEntry> Flush(string username)
    {
        // Returns an empty sequence when the user has no queue or it holds nothing; the queue
        // stays registered either way.
        if (!ClientLogs.TryGetValue(username, out var queue) || queue.Item2.Count == 0)
        {
            return Enumerable.Empty<GaldaRelClientLogEntry>();
        }

        List<GaldaRelClientLogEntry> entries = new List<GaldaRelClientLogEntry>();
        // TryTake removes entries until the queue is empty, so each entry is returned by at most
        // one Flush, and entries added concurrently may land in this batch or the next.
        while (queue.Item2.TryTake(out var entry))
        {
            entries.Add(entry);
        }

        return entries;
    }

    #endregion
}
