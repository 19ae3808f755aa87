/*
 * Carries a configuration action name and one parameter, both as strings.
 */
using GaldaRel.Enums;

namespace GaldaRel.Models.Controller
{
    public class ConfigurationActionRequestModel
    {
        public string ConfigurationAction { get; set; }
        public string Parameter { get; set; }
    }
}
