/*
 * Links an optional HomematicEventname to an API key, a target event name and up to three event
 * parameters, all held as strings.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationIftttEventsOption
    {
        #region properties

        public string? HomematicEventname { get; set; }

        public string IftttApiKey { get; set; }
        public string IftttEventname { get; set; }
        public string EventParameter1 { get; set; }
        public string EventParameter2 { get; set; }
        public string EventParameter3 { get; set; }
        #endregion
    }
}
