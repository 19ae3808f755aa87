/*
 * Pairs a free-text description with one API key string.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationIftttApiKeysOption
    {
        #region properties

        public string Description { get; set; }
        public string ApiKey { get; set; }
        #endregion
    }
}
