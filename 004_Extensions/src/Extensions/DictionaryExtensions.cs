/*
 * Formats a dictionary as one log line; for example, two entries give {ItemCount: 2, Values: [ {
 * "a": "1" }, { "b": "2" } ]}, and null or empty gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;

namespace DALDANEX.ApiClient.Extensions
{
	public static class DictionaryExtensions
	{
		public static string LogString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			if (dictionary == null || !dictionary.Any())
			{
				return string.Empty;
			}
			var value = $"{{ItemCount: {dictionary.Count}, Values: [ ";
			foreach (var kvp in dictionary)
			{
				value += $"{{ \"{kvp.Key}\": \"{kvp.Value}\" }}, ";
			}
			// remove last ", "
			value = value.Substring(0, value.Length - 2);
			value += " ]}";
			return value;
		}
	}
}
