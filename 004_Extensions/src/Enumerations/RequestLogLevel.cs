namespace DALDANEX.ApiClient.Enumerations
{
    public enum RequestLogLevel
    {
        /// <summary>
        /// Not configured: the default applies
        /// </summary>
        Inherit = 0,
        None,
        Minimal,
        Full
    }
}
