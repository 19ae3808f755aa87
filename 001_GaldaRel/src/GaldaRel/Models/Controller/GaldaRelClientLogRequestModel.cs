namespace GaldaRel.Models.Controller
{
    /// <summary>
    /// EnableClient and DisableClient are separate flags, so a request can set both or neither;
    /// nothing here rejects either case.
    /// </summary>
    public class GaldaRelClientLogRequestModel
    {
        /// <summary>
        /// Whether or not the trace should be activated for the account.
        /// </summary>
        public bool EnableClient { get; set; }

        /// <summary>
        /// Whether or not the trace should be deactivated.
        /// </summary>
        public bool DisableClient { get; set; }

        /// <summary>
        /// The account for which the trace should be activated or deactivated
        /// </summary>
        public string Account { get; set; }
    }
}
