/*
 * One client log record. The constructor stamps the local time and stores the category, event type
 * and action as the text of their enum names, so the entry holds strings rather than enum values,
 * and a value with no defined name appears as its number.
 */
using GaldaRel.NetConfig;

#nullable enable

namespace GaldaRel.Models.ClientLog
{
    public class GaldaRelClientLogEntry
    {
        #region Properties

        public DateTime Timestamp { get; set; }

        public string EventType { get; set; }

        public string EventCategory { get; set; }

        public string EventAction { get; set; }

        public string Message { get; set; }

        #endregion
        #region Constructor

        public GaldaRelClientLogEntry(LogEntryCategoryEnum category, LogEntryEventTypeEnum eventType, LogEntryActionTypeEnum eventAction, string message)
        {
            Timestamp = DateTime.Now;
            EventType = $"{eventType}";
            EventCategory = $"{category}";
            EventAction = $"{eventAction}";
            Message = message;
        }

        #endregion
    }
}
