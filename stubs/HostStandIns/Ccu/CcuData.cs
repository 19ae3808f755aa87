// Stands in for the Homematic CCU: the device data of the CCU stand-in, read from its data file (ccu-devices.json).
// The values set through statechange.cgi are kept in these objects.

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HostStandIns.Ccu;

/// <summary>
/// All objects of the CCU stand-in.
/// </summary>
public sealed class CcuData
{
    public List<CcuDevice> Devices { get; set; } = new();

    public List<CcuSystemVariable> SystemVariables { get; set; } = new();

    public List<CcuProgram> Programs { get; set; } = new();

    public List<CcuGroup> Rooms { get; set; } = new();

    public List<CcuGroup> Functions { get; set; } = new();

    public List<KodiChannelGroup> KodiChannelGroups { get; set; } = new();

    [JsonIgnore]
    public IEnumerable<CcuChannel> Channels => Devices.SelectMany(d => d.Channels);

    [JsonIgnore]
    public IEnumerable<CcuDatapoint> Datapoints => Channels.SelectMany(c => c.Datapoints);

    /// <summary>
    /// Reads the data file and links every channel to its device and every datapoint to its channel.
    /// </summary>
    public static CcuData Load(string path)
    {
        var data = JsonSerializer.Deserialize<CcuData>(File.ReadAllText(path), new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        })!;

        foreach (var device in data.Devices)
        {
            foreach (var channel in device.Channels)
            {
                channel.Device = device;
                foreach (var datapoint in channel.Datapoints)
                {
                    datapoint.Channel = channel;
                }
            }
        }

        return data;
    }
}

public sealed class CcuDevice
{
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";
    public int IseId { get; set; }
    public string Interface { get; set; } = "BidCos-RF";
    public string Type { get; set; } = "";
    public string Firmware { get; set; } = "1.0";
    public Dictionary<string, string> MasterValues { get; set; } = new();
    public List<CcuChannel> Channels { get; set; } = new();
}

public sealed class CcuChannel
{
    public int Index { get; set; }
    public string Name { get; set; } = "";
    public int IseId { get; set; }
    public string RpcType { get; set; } = "";
    public string Type { get; set; } = "0";
    public int Direction { get; set; }
    public bool Visible { get; set; } = true;
    public bool Operate { get; set; } = true;
    public List<CcuDatapoint> Datapoints { get; set; } = new();

    [JsonIgnore]
    public CcuDevice Device { get; set; } = null!;

    [JsonIgnore]
    public string Address => $"{Device.Address}:{Index}";

    /// <summary>
    /// The direction as the XML-API names it.
    /// </summary>
    [JsonIgnore]
    public string DirectionName => Direction switch { 1 => "SENDER", 2 => "RECEIVER", _ => "UNKNOWN" };
}

public sealed class CcuDatapoint
{
    public int IseId { get; set; }
    public string Type { get; set; } = "";
    public int ValueType { get; set; } = 20;
    public string Value { get; set; } = "";
    public string ValueUnit { get; set; } = "";
    public int Operations { get; set; } = 7;

    [JsonIgnore]
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    [JsonIgnore]
    public CcuChannel Channel { get; set; } = null!;

    /// <summary>
    /// The full name of the datapoint: interface.address.type.
    /// </summary>
    [JsonIgnore]
    public string Name => $"{Channel.Device.Interface}.{Channel.Address}.{Type}";
}

public sealed class CcuSystemVariable
{
    public string Name { get; set; } = "";
    public int IseId { get; set; }
    public int ValueType { get; set; } = 20;
    public string Value { get; set; } = "";
    public string Unit { get; set; } = "";

    [JsonIgnore]
    public long Timestamp { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

public sealed class CcuProgram
{
    public string Name { get; set; } = "";
    public int Id { get; set; }
    public bool Active { get; set; } = true;
}

/// <summary>
/// A room or a function with the ise ids of its channels.
/// </summary>
public sealed class CcuGroup
{
    public string Name { get; set; } = "";
    public int IseId { get; set; }
    public List<int> Channels { get; set; } = new();
}

public sealed class KodiChannelGroup
{
    public int Id { get; set; }
    public string Type { get; set; } = "tv";
    public string Label { get; set; } = "";
    public List<KodiChannel> Channels { get; set; } = new();
}

public sealed class KodiChannel
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Converts values the way the CCU stores them.
/// </summary>
public static class CcuValues
{
    /// <summary>
    /// Normalises a value for a value type: bool as true/false, float with six decimals.
    /// </summary>
    public static string Normalize(int valueType, string value)
    {
        value = value.Trim();
        switch (valueType)
        {
            case 2:
                return (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)) ? "true" : "false";
            case 4:
                return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                    ? number.ToString("F6", CultureInfo.InvariantCulture)
                    : value;
            default:
                return value;
        }
    }
}
