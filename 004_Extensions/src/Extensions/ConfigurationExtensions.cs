/*
 * Converts an IConfiguration tree into a Newtonsoft JToken by recursion: sections with children
 * become objects, sections with numbered children become arrays, and leaf sections become typed
 * values; any exception turns the whole result into null.
 */
using System;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace DALDANEX.ApiClient.Extensions
{
    public static class ConfigurationExtensions
    {
        public static JToken? Serialize(this IConfiguration configuration)
        {
            try
            {
                JObject obj = new JObject();
                foreach (var child in configuration.GetChildren())
                {
                    // For array type (list, array) the element path is "section:0"
                    // In this case we will return JToken.
                    if (child.Path.EndsWith(":0"))
                    {
                        // Once any child path ends in ':0', every child of this section becomes an
                        // array element, their keys are dropped, and the object built so far is
                        // discarded.
                        JArray array = new JArray();
                        foreach (var childlst in configuration.GetChildren())
                        {
                            array.Add(childlst.Serialize());
                        }
                        return array;
                    }

                    obj.Add(child.Key, child.Serialize());
                }

                // A section without children is a leaf; its text is tried as bool, then decimal,
                // then long, and is otherwise kept as a string, so "true" gives a boolean and
                // "12.5" gives a decimal.
                if (!obj.HasValues && configuration is IConfigurationSection section)
                {
                    if (bool.TryParse(section.Value, out bool boolValue))
                        return new JValue(boolValue);

                    if (decimal.TryParse(section.Value, out decimal decimalValue))
                        return new JValue(decimalValue);
                    
                    return long.TryParse(section.Value, out var longValue) ? new JValue(longValue) : new JValue(section.Value);
                }

                return obj;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
