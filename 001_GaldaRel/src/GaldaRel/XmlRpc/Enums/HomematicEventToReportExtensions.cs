/*
 * Parses text into HomematicEventToReport and turns an enum value back into text. Parsing tries
 * the member name first and then the EnumMember value on each member. Both directions read
 * attributes from the enum's fields by reflection.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using GaldaRel.Enums;

namespace GaldaRel.XmlRpc.Enums
{
    public static class HomematicEventToReportExtensions
    {
        public static bool TryParse(this string value, out HomematicEventToReport result)
        {
            // Enum.TryParse matches member names case-sensitively and also accepts numeric text.
            if (Enum.TryParse(value, out result))
            {
                return true;
            }

            var memberUnderTest = typeof(HomematicEventToReport);
            var enumNames = Enum.GetNames(memberUnderTest);
            foreach (var enumName in enumNames)
            {
                var enumCustomObjAttrs = memberUnderTest.GetField(enumName).GetCustomAttributes(typeof(EnumMemberAttribute), true);
                var attribute = enumCustomObjAttrs.FirstOrDefault() as EnumMemberAttribute;

                // The EnumMember value is compared ignoring case. Members without the attribute
                // are skipped, and a null value never matches.
                if (attribute != null && attribute.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    result = (HomematicEventToReport)Enum.Parse(memberUnderTest, enumName);
                    return true;
                }
            }

            // A failed parse still sets Invalid, so callers must check the return value.
            result = HomematicEventToReport.Invalid;
            return false;
        }

        /// <summary>
        /// Throws if the value has no defined name or if its field does not carry exactly one
        /// EnumMember attribute.
        /// </summary>
        public static string ToEnumString<T>(T type)
        {
            var enumType = typeof(T);
            string name = Enum.GetName(enumType, type);
            var enumMemberString = enumType.GetField(name).GetCustomAttributes(typeof(EnumMemberAttribute), true).Cast<EnumMemberAttribute>().Single();

            return enumMemberString.Value;
        }
    }
}
