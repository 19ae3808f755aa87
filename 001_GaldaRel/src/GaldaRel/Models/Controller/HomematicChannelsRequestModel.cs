/*
 * Carries the requested scopes as one string, not as a list.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicChannelsRequestModel
    {
        public string Scopes { get; set; }
    }
}
