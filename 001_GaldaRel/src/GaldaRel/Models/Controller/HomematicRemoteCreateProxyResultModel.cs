/*
 * Holds standard output and error text, an integer exit code, a resulting URL and an error
 * message.
 */
namespace GaldaRel.Models.Controller
{
    [Serializable]
    public class HomematicRemoteCreateProxyResultModel
    {
        public string StdOutput { get; set; }
        public string StdError { get; set; }
        public int ExitCode { get; set; }
        public string Url { get; set; }
        public string Error { get; set; }
    }
}
