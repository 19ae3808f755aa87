/*
 * A handle bound to one user, category and event type, which forwards each message and its action
 * to IGaldaRelClientLog.Add. Enabled starts from the log's state when the handle was created and
 * can be changed later. When it is false, messages are dropped without calling Add; when it is
 * true, Add still checks the user's current state.
 */
using GaldaRel.NetConfig;

#nullable enable

namespace GaldaRel.Models.ClientLog
{
    public class GaldaRelClientLogger : IGaldaRelClientLogger
    {
        #region Properties

        public IGaldaRelClientLog ClientLog { get; }

        public LogEntryCategoryEnum Category { get; }

        public LogEntryEventTypeEnum EventType { get; }

        public string Username { get; }

        public bool Enabled { get; set; }

        #endregion
        #region Constructor

        public GaldaRelClientLogger(IGaldaRelClientLog clientLog, LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType, string username, bool asEnabledLogger)
        {
            // A null clientLog throws ArgumentNullException; username is stored without checks.
            this.ClientLog = clientLog ?? throw new ArgumentNullException(nameof(clientLog));
            Username = username;
            Category = category;
            EventType = eventType;
            Enabled = asEnabledLogger;
        }

        #endregion
        #region Interface IGaldaRelClientLogger

        /// <summary>
        /// Adds only eventAction and message; the user, category and event type come from
        /// construction.
        /// </summary>
        public void Log(LogEntryActionTypeEnum eventAction, string message)
        {
            if (!Enabled)
            {
                return;
            }

            this.ClientLog.Add(Username, Category, EventType, eventAction, message);
        }

        #endregion
    }
}
