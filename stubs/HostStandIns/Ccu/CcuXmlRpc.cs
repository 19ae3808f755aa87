// Stands in for the Homematic CCU: the XML-RPC texts of its interface processes (rfd, hs485d, HmIP-RF, VirtualDevices).
// Like the CCU, strings are sent as untyped <value>text</value>, integers as <i4>, booleans as <boolean>, floats as <double>.

using System.Globalization;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace HostStandIns.Ccu;

/// <summary>
/// Reads XML-RPC method calls and writes the answers and the event calls of the CCU.
/// </summary>
public static class CcuXmlRpc
{
    /// <summary>
    /// Reads a method call: its name and the text of each parameter (null for arrays and structs).
    /// </summary>
    public static (string MethodName, List<string?> Parameters) ParseMethodCall(string body)
    {
        var call = XDocument.Parse(body).Root!;
        var methodName = call.Element("methodName")?.Value.Trim() ?? "";
        var parameters = call.Element("params")?.Elements("param")
                             .Select(p => p.Element("value"))
                             .Select(v => v == null ? null
                                 : !v.HasElements ? v.Value
                                 : v.Elements().First().Name.LocalName is "array" or "struct" ? null
                                 : v.Elements().First().Value)
                             .ToList() ?? new List<string?>();

        return (methodName, parameters);
    }

    /// <summary>
    /// The answer with an empty value (init).
    /// </summary>
    public static string EmptyResponse()
        => Response("<value></value>");

    /// <summary>
    /// The answer with a boolean value (ping).
    /// </summary>
    public static string BooleanResponse(bool value)
        => Response($"<value><boolean>{(value ? 1 : 0)}</boolean></value>");

    /// <summary>
    /// The fault answer for an unknown method.
    /// </summary>
    public static string Fault(int code, string message)
        => "<?xml version=\"1.0\"?><methodResponse><fault><value><struct>"
           + $"<member><name>faultCode</name><value><i4>{code}</i4></value></member>"
           + $"<member><name>faultString</name><value>{SecurityElement.Escape(message)}</value></member>"
           + "</struct></value></fault></methodResponse>";

    /// <summary>
    /// The answer of listDevices: one struct for each device and one for each of its channels (maintenance channel 0 excluded).
    /// </summary>
    public static string ListDevicesResponse(IEnumerable<CcuDevice> devices)
    {
        var values = new StringBuilder();
        foreach (var device in devices)
        {
            var channels = device.Channels.Where(c => c.Index > 0).ToList();
            values.Append("<value><struct>")
                  .Append(Member("ADDRESS", Text(device.Address)))
                  .Append(Member("TYPE", Text(device.Type)))
                  .Append(Member("PARENT", Text("")))
                  .Append(Member("FIRMWARE", Text(device.Firmware)))
                  .Append(Member("VERSION", I4(1)))
                  .Append(Member("FLAGS", I4(1)))
                  .Append(Member("RX_MODE", I4(1)))
                  .Append(Member("CHILDREN", "<value><array><data>" + string.Concat(channels.Select(c => Text(c.Address))) + "</data></array></value>"))
                  .Append("</struct></value>");

            foreach (var channel in channels)
            {
                values.Append("<value><struct>")
                      .Append(Member("ADDRESS", Text(channel.Address)))
                      .Append(Member("TYPE", Text(channel.RpcType)))
                      .Append(Member("PARENT", Text(device.Address)))
                      .Append(Member("PARENT_TYPE", Text(device.Type)))
                      .Append(Member("INDEX", I4(channel.Index)))
                      .Append(Member("DIRECTION", I4(channel.Direction)))
                      .Append(Member("VERSION", I4(1)))
                      .Append(Member("FLAGS", I4(1)))
                      .Append(Member("AES_ACTIVE", I4(0)))
                      .Append("</struct></value>");
            }
        }

        return Response($"<value><array><data>{values}</data></array></value>");
    }

    /// <summary>
    /// The call event(interfaceId, address, key, value) the CCU sends to a registered callback.
    /// </summary>
    public static string EventCall(string interfaceId, string address, string key, string value, int valueType)
        => "<?xml version=\"1.0\"?><methodCall><methodName>event</methodName><params>"
           + $"<param>{Text(interfaceId)}</param><param>{Text(address)}</param><param>{Text(key)}</param>"
           + $"<param>{TypedValue(value, valueType)}</param></params></methodCall>";

    private static string TypedValue(string value, int valueType)
        => valueType switch
        {
            2 => $"<value><boolean>{(CcuValues.Normalize(2, value) == "true" ? 1 : 0)}</boolean></value>",
            4 => $"<value><double>{CcuValues.Normalize(4, value)}</double></value>",
            16 when int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) => I4(number),
            _ => Text(value)
        };

    private static string Response(string value)
        => $"<?xml version=\"1.0\"?><methodResponse><params><param>{value}</param></params></methodResponse>";

    private static string Member(string name, string value)
        => $"<member><name>{name}</name>{value}</member>";

    private static string Text(string text)
        => $"<value>{SecurityElement.Escape(text)}</value>";

    private static string I4(int number)
        => $"<value><i4>{number}</i4></value>";
}
