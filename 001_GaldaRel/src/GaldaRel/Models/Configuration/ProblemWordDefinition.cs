/*
 * Pairs a problem word with a replacement string.
 */
namespace GaldaRel.Models.Configuration
{
    public class ProblemWordDefinition
    {
        public string ProblemWord { get; set; }
        public string Replacement { get; set; }
    }
}
