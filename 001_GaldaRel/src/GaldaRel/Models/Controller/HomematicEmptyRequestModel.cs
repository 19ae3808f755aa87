/*
 * Carries only a version string, with no other fields.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicEmptyRequestModel
    {
        public string Version { get; set; }
    }
}
