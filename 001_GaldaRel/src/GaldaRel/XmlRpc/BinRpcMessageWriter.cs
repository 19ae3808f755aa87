/*
 * Encodes a BIN-RPC request or response in the binary wire format and writes it to a stream in one
 * piece. The body is first built in a memory buffer, tagging each value with its 32-bit type code,
 * so its length is known before the eight-byte header is written. Integers are big endian, strings
 * are Latin-1 with a length prefix, and doubles are a mantissa/exponent pair. Disposing the writer
 * closes the stream unless leaveOpen was set.
 */
using System.Buffers.Binary;
using System.Collections;
using System.IO;
using System.Text;

namespace GaldaRel.XmlRpc;

/// <summary>
/// Writes a BIN-RPC message in the binary format to a stream (see <see cref="BinRpcBinaryMessageReader"/>).
/// </summary>
public class BinRpcMessageWriter : IBinRpcMessageWriter, IDisposable
{
    private Stream Stream { get; }

    private bool LeaveOpen { get; }

    /// <param name="stream">The stream the message is written to.</param>
    /// <param name="leaveOpen">Leaves <paramref name="stream"/> open when the writer is disposed.</param>
    public BinRpcMessageWriter(Stream stream, bool leaveOpen)
    {
        Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        LeaveOpen = leaveOpen;
    }

    /// <inheritdoc />
    public void WriteMessage(BinRpcMessage message)
    {
        var body = new MemoryStream();
        BinRpcMessageType messageType;

        switch (message)
        {
            case BinRpcRequest request:
                messageType = BinRpcMessageType.Request;
                WriteString(body, request.Method);
                // A null parameter list is sent as a count of 0.
                var parameters = request.Parameters ?? new List<object>();
                WriteInt32(body, parameters.Count);
                foreach (var parameter in parameters)
                {
                    WriteValue(body, parameter);
                }
                break;

            case BinRpcResponse response:
                messageType = response.IsFault ? BinRpcMessageType.Fault : BinRpcMessageType.Response;
                // A response without a result gets an empty body, so the header carries length 0.
                if (response.Result != null)
                {
                    WriteValue(body, response.Result);
                }
                break;

            default:
                throw new ArgumentException($"Unknown BIN-RPC message {message?.GetType().Name}", nameof(message));
        }

        // The header is the bytes 'B', 'i', 'n', then the message type byte, then the body length
        // as a big-endian Int32.
        var header = new byte[8];
        header[0] = (byte)'B';
        header[1] = (byte)'i';
        header[2] = (byte)'n';
        header[3] = (byte)messageType;
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), (int)body.Length);

        Stream.Write(header);
        // GetBuffer can return more bytes than were written, so only body.Length bytes are sent.
        Stream.Write(body.GetBuffer(), 0, (int)body.Length);
        Stream.Flush();
    }

    private static void WriteValue(Stream body, object value)
    {
        switch (value)
        {
            // Null has no BIN-RPC type of its own and is sent as an empty string.
            case null:
                WriteInt32(body, (int)BinRpcDataType.String);
                WriteString(body, string.Empty);
                break;

            case bool boolValue:
                WriteInt32(body, (int)BinRpcDataType.Boolean);
                body.WriteByte(boolValue ? (byte)1 : (byte)0);
                break;

            case int or short or byte:
                WriteInt32(body, (int)BinRpcDataType.Integer);
                WriteInt32(body, Convert.ToInt32(value));
                break;

            case long longValue:
                WriteInt32(body, (int)BinRpcDataType.Integer);
                // The integer type holds only 32 bits, so a long outside the Int32 range makes the
                // checked cast throw OverflowException.
                WriteInt32(body, checked((int)longValue));
                break;

            case double or float or decimal:
                WriteInt32(body, (int)BinRpcDataType.Double);
                WriteDouble(body, Convert.ToDouble(value));
                break;

            // Strings are matched before IEnumerable, and IDictionary is matched before
            // IEnumerable too, because both are enumerable and would otherwise be encoded as
            // arrays.
            case string stringValue:
                WriteInt32(body, (int)BinRpcDataType.String);
                WriteString(body, stringValue);
                break;

            case IDictionary dictionary:
                WriteInt32(body, (int)BinRpcDataType.Struct);
                WriteInt32(body, dictionary.Count);
                foreach (DictionaryEntry member in dictionary)
                {
                    // Struct member names are written as bare length-prefixed strings without a
                    // type tag; only the values carry one.
                    WriteString(body, Convert.ToString(member.Key));
                    WriteValue(body, member.Value);
                }
                break;

            case IEnumerable enumerable:
                var items = enumerable.Cast<object>().ToList();
                WriteInt32(body, (int)BinRpcDataType.Array);
                WriteInt32(body, items.Count);
                items.ForEach(item => WriteValue(body, item));
                break;

            default:
                throw new NotSupportedException($"BIN-RPC has no encoding for values of type {value.GetType().Name}");
        }
    }

    /// <summary>
    /// A double is written as mantissa and exponent (both 32 bit): value = mantissa / 2^30 * 2^exponent.
    /// </summary>
    private static void WriteDouble(Stream body, double value)
    {
        // ILogB gives the floor of log2|value|, and adding 1 scales |value| / 2^exponent into
        // [0.5, 1) before it is multiplied by 2^30. Example: 3.0 gives ILogB 1, so exponent 2, 3/4
        // = 0.75 and mantissa 805306368. Zero is written as 0 and 0.
        var exponent = value == 0 ? 0 : Math.ILogB(value) + 1;
        var mantissa = (int)Math.Round(value / Math.Pow(2, exponent) * 0x40000000);
        WriteInt32(body, mantissa);
        WriteInt32(body, exponent);
    }

    private static void WriteInt32(Stream body, int value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        body.Write(bytes);
    }

    private static void WriteString(Stream body, string value)
    {
        // Latin-1 gives one byte per character, and a null string is written with length 0.
        var bytes = Encoding.Latin1.GetBytes(value ?? string.Empty);
        WriteInt32(body, bytes.Length);
        body.Write(bytes);
    }

    public void Dispose()
    {
        if (!LeaveOpen)
        {
            Stream.Dispose();
        }

        GC.SuppressFinalize(this);
    }
}
