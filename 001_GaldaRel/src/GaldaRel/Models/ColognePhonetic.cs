using System.Text;

namespace GaldaRel.Models;

/// <summary>
/// The Cologne phonetics (Kölner Phonetik) of words: German words that sound alike get the same code
/// (e.g. "Meier", "Mayr" and "Maier" all become "67"). Used to match spoken room names.
/// </summary>
public static class ColognePhonetic
{
    /// <summary>
    /// Gets the phonetic codes of the given texts.
    /// </summary>
    /// <param name="texts">The texts.</param>
    /// <returns>The phonetic code of each text</returns>
    public static IEnumerable<string> Phonetic(IEnumerable<string> texts)
    {
        return texts?.Select(Phonetic).ToList() ?? new List<string>();
    }

    /// <summary>
    /// Gets the phonetic code of the given text. Each word is coded separately; the codes are separated by a blank.
    /// Characters other than letters and blanks are ignored.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <returns>The phonetic code</returns>
    public static string Phonetic(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var words = Normalize(text).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(" ", words.Select(PhoneticOfWord).Where(code => code.Length > 0));
    }

    private static string Normalize(string text)
    {
        var builder = new StringBuilder(text.Length);
        foreach (var c in text.ToUpperInvariant())
        {
            switch (c)
            {
                case 'Ä': builder.Append('A'); break;
                case 'Ö': builder.Append('O'); break;
                case 'Ü': builder.Append('U'); break;
                case 'ß': builder.Append('S'); break;
                case >= 'A' and <= 'Z': builder.Append(c); break;
                default:
                    if (char.IsWhiteSpace(c))
                    {
                        builder.Append(' ');
                    }

                    break;
            }
        }

        return builder.ToString();
    }

    private static string PhoneticOfWord(string word)
    {
        var codes = new StringBuilder();
        for (var i = 0; i < word.Length; i++)
        {
            var previous = i > 0 ? word[i - 1] : '\0';
            var next = i < word.Length - 1 ? word[i + 1] : '\0';
            codes.Append(Code(word[i], previous, next, i == 0));
        }

        var result = new StringBuilder();
        for (var i = 0; i < codes.Length; i++)
        {
            var code = codes[i];
            if (i > 0 && code == codes[i - 1])
            {
                continue;
            }

            if (code == '0' && i > 0)
            {
                continue;
            }

            result.Append(code);
        }

        return result.ToString();
    }

    private static string Code(char c, char previous, char next, bool isFirst)
    {
        switch (c)
        {
            case 'A': case 'E': case 'I': case 'J': case 'O': case 'U': case 'Y':
                return "0";
            case 'H':
                return string.Empty;
            case 'B':
                return "1";
            case 'P':
                return next == 'H' ? "3" : "1";
            case 'D': case 'T':
                return next is 'C' or 'S' or 'Z' ? "8" : "2";
            case 'F': case 'V': case 'W':
                return "3";
            case 'G': case 'K': case 'Q':
                return "4";
            case 'C':
                if (isFirst)
                {
                    return next is 'A' or 'H' or 'K' or 'L' or 'O' or 'Q' or 'R' or 'U' or 'X' ? "4" : "8";
                }

                return previous is not ('S' or 'Z') && next is 'A' or 'H' or 'K' or 'O' or 'Q' or 'U' or 'X' ? "4" : "8";
            case 'X':
                return previous is 'C' or 'K' or 'Q' ? "8" : "48";
            case 'L':
                return "5";
            case 'M': case 'N':
                return "6";
            case 'R':
                return "7";
            case 'S': case 'Z':
                return "8";
            default:
                return string.Empty;
        }
    }
}
