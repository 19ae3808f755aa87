namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for enumerables of strings
/// </summary>
public static class StringEnumerableExtensions
{
    /// <summary>
    /// Determines whether the list contains the given value, using the given comparison.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <param name="value">The value.</param>
    /// <param name="comparisonType">The comparison type.</param>
    /// <returns><c>true</c> if an entry equals the value; otherwise <c>false</c></returns>
    public static bool Contains(this IEnumerable<string> list, string value, StringComparison comparisonType)
    {
        return list != null && list.Any(entry => string.Equals(entry, value, comparisonType));
    }

    /// <summary>
    /// Determines whether the list contains none of the given values, using the given comparison.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <param name="values">The values.</param>
    /// <param name="comparisonType">The comparison type.</param>
    /// <returns><c>true</c> if no entry equals one of the values; otherwise <c>false</c></returns>
    public static bool ContainsNone(this IEnumerable<string> list, IEnumerable<string> values, StringComparison comparisonType)
    {
        return values == null || values.All(value => !list.Contains(value, comparisonType));
    }

    /// <summary>
    /// Joins the strings to a readable text.
    /// </summary>
    /// <param name="list">The list.</param>
    /// <returns>The entries, seperated by comma</returns>
    public static string ToText(this IEnumerable<string> list) => list.AggregateWithSeperator(", ");
}
