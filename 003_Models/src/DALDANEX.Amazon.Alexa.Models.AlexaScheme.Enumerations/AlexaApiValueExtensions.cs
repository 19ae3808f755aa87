using System;
using System.Reflection;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations
{
    /// <summary>
    /// The value an enumeration member stands for in the Alexa Smart Home API (e.g. "Alexa.PowerController").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AlexaApiValueAttribute : Attribute
    {
        public string Value { get; }

        public AlexaApiValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class AlexaApiValueExtensions
    {
        /// <summary>
        /// Returns the Alexa API value of an enumeration member, or its name if the member has no <see cref="AlexaApiValueAttribute"/>.
        /// </summary>
        public static string AlexaApiValue(this Enum value)
        {
            var name = value.ToString();
            var attribute = value.GetType().GetField(name)?.GetCustomAttribute<AlexaApiValueAttribute>();
            return attribute?.Value ?? name;
        }
    }
}
