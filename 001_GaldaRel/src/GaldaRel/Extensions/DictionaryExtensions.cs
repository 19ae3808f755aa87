using Microsoft.Extensions.Primitives;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains extensions to quickly modify a dictionary
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Adds the or update.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public static void AddOrUpdate(this Dictionary<string, StringValues> dictionary, StringValues key, string value)
    {
        // The StringValues key converts implicitly to string, so a key holding several values
        // becomes their comma-joined form.
        if (dictionary.ContainsKey(key))
        {
            dictionary[key] = value;
        }
        else
        {
            dictionary.Add(key, value);
        }
    }

    /// <summary>
    /// To the simple dictionary.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <returns></returns>
    public static Dictionary<string, string> ToSimpleDictionary(this Dictionary<string, StringValues> dictionary)
    {
        // Only the first value of each entry is kept. An entry with no values maps to null.
        return dictionary.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value.FirstOrDefault());
    }
}
