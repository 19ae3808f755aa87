/*
 * Groups a description with an application API token and a user key, all kept as plain strings.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationPushoverApiKeysOption
    {
        #region properties

        public string Description { get; set; }
        public string ApplicationApiToken { get; set; }
        public string UserKey { get; set; }

        #endregion
    }
}
