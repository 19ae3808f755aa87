/*
 * Carries only the user name for a delete request.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicDeleteVpnUserRequestModel
    {
        public string Username { get; set; }
    }
}
