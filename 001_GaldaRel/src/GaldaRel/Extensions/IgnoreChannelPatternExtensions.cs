using GaldaRel.Models.Configuration;

namespace GaldaRel.Extensions;

public static class IgnoreChannelPatternExtensions
{
    /// <summary>
    /// Determines whether [contains] [the specified name].
    /// </summary>
    /// <param name="ignoreChannelPatterns">The ignore channel patterns.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public static bool Contains(this List<IgnoreChannelPattern> ignoreChannelPatterns, string name)
    {
        // Empty patterns and an empty name never match. Regex patterns follow their own casing
        // rules, while plain patterns are case-insensitive substring tests. The first match ends
        // the search.
        var isMatch = false;
        foreach (var pattern in ignoreChannelPatterns)
        {
            if (string.IsNullOrEmpty(pattern.Pattern) || string.IsNullOrEmpty(name)) continue;
            isMatch = pattern.PatternIsRegularExpression ? System.Text.RegularExpressions.Regex.IsMatch(name, pattern.Pattern) : name.Contains(pattern.Pattern, StringComparison.OrdinalIgnoreCase);
            if (isMatch) break;
        }
        return isMatch;
    }
}
