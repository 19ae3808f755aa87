/*
 * Converts between XmlRpcClientCommand and text. Parsing accepts a member name or its EnumMember
 * value. ToXmlRpcMethodname gives the method name used in an outgoing XML-RPC call.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using GaldaRel.Enums;

namespace GaldaRel.XmlRpc.Enums
{
    public static class XmlRpcClientCommandExtensions
    {
        public static bool TryParse(this string value, out XmlRpcClientCommand result)
        {
            // Exact member names and numeric text are accepted here, before the attribute values
            // are searched.
            if (Enum.TryParse(value, out result))
            {
                return true;
            }

            var memberUnderTest = typeof(XmlRpcClientCommand);
            var enumNames = Enum.GetNames(memberUnderTest);
            foreach (var enumName in enumNames)
            {
                var enumCustomObjAttrs = memberUnderTest.GetField(enumName).GetCustomAttributes(typeof(EnumMemberAttribute), true);
                var attribute = enumCustomObjAttrs.FirstOrDefault() as EnumMemberAttribute;

                // The comparison ignores case. Members without an EnumMember attribute are
                // skipped.
                if (attribute != null && attribute.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    result = (XmlRpcClientCommand)Enum.Parse(memberUnderTest, enumName);
                    return true;
                }
            }

            // On failure the result is Init, which is a real command, so only the return value
            // tells a failed parse from a parsed Init.
            result = XmlRpcClientCommand.Init;
            return false;
        }

        /// <summary>
        /// Each command maps to a fixed method name, and ListMethods maps to "system.listMethods".
        /// Any value without a case, including a newly added enum member, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ToXmlRpcMethodname(this XmlRpcClientCommand command)
        {
            return command switch
            {
                XmlRpcClientCommand.Init => "init",
                XmlRpcClientCommand.ReportValueUsage => "reportValueUsage",
                XmlRpcClientCommand.ListDevices => "listDevices",
                XmlRpcClientCommand.GetAllMetadata => "getAllMetadata",
                XmlRpcClientCommand.GetMetadata => "getMetadata",
                XmlRpcClientCommand.Ping => "ping",
                XmlRpcClientCommand.ListMethods => "system.listMethods",
                _ => throw new ArgumentOutOfRangeException(nameof(command), command, null),
            };
        }
    }
}
