/*
 * Turns a BIN-RPC request or response object into one compact JSON object and appends it to a
 * string writer. It recurses through parameters and results, so nested structs become JSON objects
 * and lists become JSON arrays. Each call to Write adds another object to the same text, with no
 * separator between messages.
 */
using System.Collections;
using System.IO;
using Newtonsoft.Json;

namespace GaldaRel.XmlRpc;

/// <summary>
/// Writes a BIN-RPC message as compact JSON text to <see cref="Writer"/>:
/// a request as <c>{"Method":…,"Parameters":[…]}</c>, a response as <c>{"Result":…}</c>, a fault as <c>{"Fault":…}</c>.
/// </summary>
public class BinRpcMessageDebugWriter
{
    /// <summary>
    /// The written JSON text.
    /// </summary>
    public StringWriter Writer { get; } = new();

    /// <summary>
    /// Writes the message as JSON.
    /// </summary>
    public void Write(BinRpcMessage message)
    {
        // CloseOutput is false so that disposing the JSON writer at the end of Write leaves Writer
        // open for the next message.
        using var json = new JsonTextWriter(Writer) { Formatting = Formatting.None, CloseOutput = false };
        json.WriteStartObject();
        // A message that is neither a request nor a response still produces an empty object {}.
        switch (message)
        {
            case BinRpcRequest request:
                json.WritePropertyName("Method");
                json.WriteValue(request.Method);
                json.WritePropertyName("Parameters");
                WriteValue(json, request.Parameters);
                break;

            case BinRpcResponse response:
                json.WritePropertyName(response.IsFault ? "Fault" : "Result");
                WriteValue(json, response.Result);
                break;
        }
        json.WriteEndObject();
    }

    private static void WriteValue(JsonWriter json, object value)
    {
        switch (value)
        {
            case null:
                json.WriteNull();
                break;

            case string or bool or int or long or double:
                json.WriteValue(value);
                break;

            // IDictionary is tested before IEnumerable because a dictionary is also enumerable.
            // Strings are matched above for the same reason, so they are not written as arrays of
            // characters.
            case IDictionary dictionary:
                json.WriteStartObject();
                foreach (DictionaryEntry member in dictionary)
                {
                    json.WritePropertyName(Convert.ToString(member.Key));
                    WriteValue(json, member.Value);
                }
                json.WriteEndObject();
                break;

            case IEnumerable enumerable:
                json.WriteStartArray();
                foreach (var item in enumerable)
                {
                    WriteValue(json, item);
                }
                json.WriteEndArray();
                break;

            default:
                // Types not listed above, such as float, short or decimal, are written as
                // invariant-culture strings, e.g. 0.5f becomes "0.5".
                json.WriteValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                break;
        }
    }
}
