/*
 * Names a scope and holds a QuerySpecificIds flag and a list of variable ids.
 */
namespace GaldaRel.Models.Controller
{
    public class HomematicScopeObjectRequestModel
    {
        public string Scope { get; set; }
        public bool QuerySpecificIds { get; set; }
        public List<int> VariableIds { get; set; }
    }
}
