/*
 * Links an optional HomematicEventname to an API key and the fields of one notification: event
 * name, device, title, message, sound and an integer Priority.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationPushoverEventsOption
    {
        #region properties

        public string? HomematicEventname { get; set; }

        public string PushoverApiKey { get; set; }
        public string PushoverEventname { get; set; }
        public string Device { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public int Priority { get; set; }
        public string Sound { get; set; }

        #endregion
    }
}
