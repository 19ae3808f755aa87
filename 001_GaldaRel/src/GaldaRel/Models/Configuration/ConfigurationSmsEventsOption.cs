/*
 * Links an optional HomematicEventname to an SMS recipient, an event name and a message text.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationSmsEventsOption
    {
        #region properties

        public string? HomematicEventname { get; set; }

        public string SmsRecipient { get; set; }
        public string SmsEventname { get; set; }
        public string Message { get; set; }

        #endregion
    }
}
