/*
 * Holds an ignore pattern with a description and records, at construction, whether the pattern
 * compiles as a .NET regular expression. The constructor always goes through the private Pattern
 * setter, so IsRegularExpression is set once construction is done.
 */
using System.Text.RegularExpressions;

namespace GaldaRel.Models.Configuration
{
    public class IgnoreChannelPattern
    {
        private string _pattern;

        public string Description { get; private set; }
        public string Pattern
        {
            get
            {
                return _pattern;
            }
            private set
            {
                _pattern = value;
                // The Regex is built only to test the syntax and is then dropped. Any exception
                // records false, for example from an unbalanced "(abc" or a null pattern. Plain
                // text such as "Lamp" is also valid syntax and records true.
                try
                {
                    Regex regex = new Regex(_pattern);
                    IsRegularExpression = true;
                }
                catch (Exception ex)
                {
                    IsRegularExpression = false;
                }
            }
        }

        private bool? IsRegularExpression { get; set; }

        public bool PatternIsRegularExpression
        {
            get
            {
                if (IsRegularExpression.HasValue)
                {
                    return IsRegularExpression.Value;
                }
                return false;
            }
        }

        public IgnoreChannelPattern(string pattern, string description)
        {
            Pattern = pattern;
            Description = description;
        }
    }
}
