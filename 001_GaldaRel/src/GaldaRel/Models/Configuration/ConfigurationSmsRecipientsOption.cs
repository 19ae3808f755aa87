/*
 * Pairs a free-text description with a recipient string, whose format is not checked here.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationSmsRecipientsOption
    {
        #region properties

        public string Description { get; set; }
        public string Recipient { get; set; }
        #endregion
    }
}
