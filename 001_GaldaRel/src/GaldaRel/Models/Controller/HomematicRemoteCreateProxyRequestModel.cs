/*
 * Carries a remote port, user name, email address and password for creating a proxy.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicRemoteCreateProxyRequestModel
    {
        public int HomematicRemotePort { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public string HomematicRemotePassword { get; set; }
    }
}
