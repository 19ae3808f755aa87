/*
 * Parses one BIN-RPC message per ReadMessage call. It reads the fixed eight-byte header, then the
 * whole body into memory, and decodes the body with helpers that share a single ref offset, so
 * each helper resumes exactly where the previous one stopped. ReadValue recurses for arrays and
 * structs. Every primitive read goes through CheckAvailable, so truncated content becomes
 * InvalidDataException rather than an index error. A successful call consumes exactly eight bytes
 * plus the declared body length from the stream.
 */
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace GaldaRel.XmlRpc;

/// <summary>
/// Reads a BIN-RPC message in the binary format from a stream:
/// "Bin", the message type byte, the body length (32 bit, big endian) and the body.
/// A request body holds the method name and the parameter values, a response body the result value.
/// </summary>
public class BinRpcBinaryMessageReader : IBinRpcMessageReader
{
    /// <summary>
    /// How deep arrays and structs may be nested in a value: deeper data would overflow the stack of the reading.
    /// </summary>
    private const int MaximumNestingDepth = 64;

    private Stream Stream { get; }

    public BinRpcBinaryMessageReader(Stream stream)
    {
        Stream = stream ?? throw new ArgumentNullException(nameof(stream));
    }

    /// <inheritdoc />
    /// <exception cref="EndOfStreamException">The stream ends before the message.</exception>
    /// <exception cref="InvalidDataException">The data is no BIN-RPC message.</exception>
    public BinRpcMessage ReadMessage()
    {
        var header = new byte[8];
        // Bytes 0-2 must be "Bin", byte 3 is the message type and bytes 4-7 are the body length;
        // ReadExactly throws EndOfStreamException if the stream ends within these eight bytes.
        Stream.ReadExactly(header);
        if (header[0] != 'B' || header[1] != 'i' || header[2] != 'n')
        {
            throw new InvalidDataException("No BIN-RPC message (header 'Bin' missing)");
        }

        var bodyLength = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(4));
        if (bodyLength < 0)
        {
            throw new InvalidDataException("BIN-RPC message body length is negative");
        }
        // The body is read completely before decoding, so content that overruns the body is
        // detected by checking offsets against body.Length rather than by the stream running out.
        var body = ReadBody(bodyLength);
        var offset = 0;

        switch ((BinRpcMessageType)header[3])
        {
            case BinRpcMessageType.Request:
                // A request body holds the method name string, a 32-bit parameter count, then that
                // many values; bytes left after the last value are not checked.
                var request = new BinRpcRequest(string.Empty) { Method = ReadString(body, ref offset) };
                var parameterCount = ReadInt32(body, ref offset);
                var parameters = new List<object>(parameterCount);
                for (var i = 0; i < parameterCount; i++)
                {
                    parameters.Add(ReadValue(body, ref offset));
                }
                request.Parameters = parameters;
                return request;

            case BinRpcMessageType.Response:
            case BinRpcMessageType.Fault:
                // Response and Fault share the same layout and differ only in the header byte; an
                // empty body yields a null Result instead of an exception.
                return new BinRpcResponse
                {
                    IsFault = header[3] == (byte)BinRpcMessageType.Fault,
                    Result = offset < body.Length ? ReadValue(body, ref offset) : null
                };

            default:
                throw new InvalidDataException($"Unknown BIN-RPC message type 0x{header[3]:X2}");
        }
    }

    /// <summary>
    /// Copies in chunks of at most 81920 bytes, so memory grows with the bytes that actually arrive
    /// rather than with the declared length; a stream ending early throws EndOfStreamException.
    /// Example: length 200000 takes reads of at most 81920, 81920 and 36160 bytes.
    /// </summary>
    private byte[] ReadBody(int length)
    {
        using var buffer = new MemoryStream();
        var chunk = new byte[Math.Min(length, 81920)];
        var remaining = length;
        while (remaining > 0)
        {
            var read = Stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
            if (read == 0)
            {
                throw new EndOfStreamException();
            }
            buffer.Write(chunk, 0, read);
            remaining -= read;
        }
        return buffer.ToArray();
    }

    private static object ReadValue(byte[] body, ref int offset, int depth = 0)
    {
        // The top-level value has depth 0 and each array element or struct member one more, so
        // nesting down to depth 64 is accepted and one level deeper is rejected.
        if (depth > MaximumNestingDepth)
        {
            throw new InvalidDataException("BIN-RPC values are nested too deeply");
        }
        // Every value starts with its type code as a big-endian 32-bit int.
        var dataType = (BinRpcDataType)ReadInt32(body, ref offset);
        switch (dataType)
        {
            case BinRpcDataType.Integer:
                return ReadInt32(body, ref offset);

            case BinRpcDataType.Boolean:
                CheckAvailable(body, offset, 1);
                // A boolean is a single byte, and any nonzero byte reads as true.
                return body[offset++] != 0;

            case BinRpcDataType.String:
                return ReadString(body, ref offset);

            case BinRpcDataType.Double:
                var mantissa = ReadInt32(body, ref offset);
                var exponent = ReadInt32(body, ref offset);
                // The mantissa is scaled by 2^30, so 0x40000000 stands for 1.0 before the exponent
                // is applied; example: mantissa 0x20000000 with exponent 1 gives 0.5 * 2 = 1.0.
                return mantissa / (double)0x40000000 * Math.Pow(2, exponent);

            case BinRpcDataType.Array:
                var count = ReadInt32(body, ref offset);
                var array = new List<object>(count);
                for (var i = 0; i < count; i++)
                {
                    array.Add(ReadValue(body, ref offset, depth + 1));
                }
                return array;

            case BinRpcDataType.Struct:
                var memberCount = ReadInt32(body, ref offset);
                var members = new Dictionary<string, object>(memberCount);
                for (var i = 0; i < memberCount; i++)
                {
                    var name = ReadString(body, ref offset);
                    // A repeated member name overwrites the earlier value instead of throwing,
                    // because the indexer is used rather than Add.
                    members[name] = ReadValue(body, ref offset, depth + 1);
                }
                return members;

            default:
                throw new InvalidDataException($"Unknown BIN-RPC data type 0x{(int)dataType:X}");
        }
    }

    private static int ReadInt32(byte[] body, ref int offset)
    {
        CheckAvailable(body, offset, 4);
        var value = BinaryPrimitives.ReadInt32BigEndian(body.AsSpan(offset));
        offset += 4;
        return value;
    }

    private static string ReadString(byte[] body, ref int offset)
    {
        var length = ReadInt32(body, ref offset);
        CheckAvailable(body, offset, length);
        // Latin1 maps each byte to exactly one character, so the length prefix counts bytes and
        // characters alike.
        var value = Encoding.Latin1.GetString(body, offset, length);
        offset += length;
        return value;
    }

    private static void CheckAvailable(byte[] body, int offset, int length)
    {
        // A negative length is rejected here, which also covers negative string lengths read from
        // the body.
        if (length < 0 || offset + length > body.Length)
        {
            throw new InvalidDataException("BIN-RPC message body is shorter than its content");
        }
    }
}
