/*
 * Associates an AlexaName with a HomematicName, plus an optional description and an optional list
 * of scopes.
 */
namespace GaldaRel.Models.Configuration
{
    public class ConfigurationProgram
    {
        public string AlexaName { get; set; }

        public string HomematicName { get; set; }

        public string? Description { get; set; }

        public List<string>? Scopes { get; set; }
    }
}
