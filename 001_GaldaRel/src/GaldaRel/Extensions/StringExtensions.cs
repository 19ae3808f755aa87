using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using GaldaRel.Models.Configuration;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions for strings (names, speech output, value formatting)
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Replaces every occurrence of <paramref name="oldValue"/>, ignoring the case.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="oldValue">The value to replace.</param>
    /// <param name="newValue">The replacement.</param>
    /// <returns>The text with all occurrences replaced</returns>
    public static string ReplaceCaseInsensitive(this string text, string oldValue, string newValue)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
        {
            return text;
        }

        return text.Replace(oldValue, newValue ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Replaces the configured problem words (words Alexa does not understand well) by their replacements, ignoring the case.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="problemWords">The problem word definitions.</param>
    /// <returns>The text with all problem words replaced</returns>
    public static string ReplaceProblemWords(this string text, IEnumerable<ProblemWordDefinition> problemWords)
    {
        if (string.IsNullOrEmpty(text) || problemWords == null)
        {
            return text;
        }

        return problemWords.Where(pw => !string.IsNullOrEmpty(pw?.ProblemWord))
                           .Aggregate(text, (current, pw) => current.ReplaceCaseInsensitive(pw.ProblemWord, pw.Replacement));
    }

    /// <summary>
    /// Formats the string with the given arguments (invariant culture). When the string is no valid format string
    /// for the arguments, it is returned unchanged.
    /// </summary>
    /// <param name="format">The format string.</param>
    /// <param name="args">The arguments.</param>
    /// <returns>The formatted string</returns>
    public static string TryFormat(this string format, params object[] args)
    {
        if (string.IsNullOrEmpty(format))
        {
            return format;
        }

        try
        {
            return string.Format(CultureInfo.InvariantCulture, format, args ?? Array.Empty<object>());
        }
        catch (FormatException)
        {
            return format;
        }
    }

    /// <summary>
    /// Removes needless decimal places of a decimal string with a comma as decimal separator ("21,50" => "21,5", "21,00" => "21").
    /// </summary>
    /// <param name="value">The decimal string.</param>
    /// <returns>The cleaned decimal string</returns>
    public static string CleanupEndingsForDecimalString(this string value)
    {
        if (string.IsNullOrEmpty(value) || !value.Contains(','))
        {
            return value;
        }

        return value.TrimEnd('0').TrimEnd(',');
    }

    /// <summary>
    /// Converts a decimal value read from the CCU ("21.500000") into a string Alexa speaks ("21,5").
    /// When <paramref name="isIntPercentValue"/> is set, the value is a level between 0 and 1 and is returned as whole percent ("0.750000" => "75").
    /// </summary>
    /// <param name="value">The value read from the CCU.</param>
    /// <param name="isIntPercentValue">Whether the value is a level to speak as whole percent.</param>
    /// <returns>The speaking string, or an empty string when the value is no decimal</returns>
    public static string HomematicDecimalValueStringToSpeakingString(this string value, bool isIntPercentValue = false)
    {
        if (!decimal.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var decimalValue))
        {
            return string.Empty;
        }

        if (isIntPercentValue)
        {
            return Math.Round(decimalValue * 100, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
        }

        return decimalValue.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
    }

    /// <summary>
    /// Converts a SSML speech output into the plain text shown on the Alexa card.
    /// </summary>
    /// <param name="ssml">The SSML speech output.</param>
    /// <returns>The plain text</returns>
    public static string ToCardData(this string ssml)
    {
        if (string.IsNullOrEmpty(ssml))
        {
            return ssml;
        }

        var text = Regex.Replace(ssml, "<[^>]*>", " ");
        text = WebUtility.HtmlDecode(text);
        text = Regex.Replace(text, @"\s+", " ").Trim();
        return Regex.Replace(text, @"\s+([.,;:!?])", "$1");
    }

    /// <summary>
    /// Removes the diacritics (accents, umlaut dots) of all characters.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>The text without diacritics</returns>
    public static string RemoveDiacritics(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var builder = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(c);
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Replaces the German umlauts and ß by their two letter spelling (ä => ae, ß => ss).
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>The text without umlauts</returns>
    public static string ReplaceGermanUmlauts(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return text.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue")
                   .Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue")
                   .Replace("ß", "ss");
    }
}
