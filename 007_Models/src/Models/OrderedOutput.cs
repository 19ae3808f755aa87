/*
 * Pairs a text output with an integer position, both settable.
 */
namespace DALDANEX.SecureShell.Models
{
    public class OrderedOutput
    {
        public int Position { get; set; }
        public string Output { get; set; }
    }
}
