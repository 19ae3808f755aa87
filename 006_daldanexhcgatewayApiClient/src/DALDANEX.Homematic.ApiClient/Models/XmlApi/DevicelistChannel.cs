using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A channel of a device of the device list.
/// </summary>
public class DevicelistChannel
{
    /// <summary>
    /// The name of the channel.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// The name of the channel with resolved HTML entities and without surrounding blanks.
    /// </summary>
    [XmlIgnore]
    public string Propername => XmlApiNames.ProperName(Name);

    /// <summary>
    /// The numeric channel type (e.g. 26 for a switch channel).
    /// </summary>
    [XmlAttribute("type")]
    public string Type { get; set; }

    /// <summary>
    /// The address of the channel (serial number and index).
    /// </summary>
    [XmlAttribute("address")]
    public string Address { get; set; }

    /// <summary>
    /// The ise id of the channel.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The direction of the channel (SENDER, RECEIVER, UNKNOWN).
    /// </summary>
    [XmlAttribute("direction")]
    public string Direction { get; set; }

    /// <summary>
    /// The ise id of the device of the channel.
    /// </summary>
    [XmlAttribute("parent_device")]
    public string ParentDevice { get; set; }

    /// <summary>
    /// The index of the channel.
    /// </summary>
    [XmlAttribute("index")]
    public string Index { get; set; }

    /// <summary>
    /// The ise id of the group partner channel, empty if there is none.
    /// </summary>
    [XmlAttribute("group_partner")]
    public string GroupPartner { get; set; }

    /// <summary>
    /// True, if the channel supports AES.
    /// </summary>
    [XmlAttribute("aes_available")]
    public string AesAvailable { get; set; }

    /// <summary>
    /// The transmission mode of the channel (DEFAULT, AES).
    /// </summary>
    [XmlAttribute("transmission_mode")]
    public string TransmissionMode { get; set; }

    /// <summary>
    /// True, if the channel is visible.
    /// </summary>
    [XmlAttribute("visible")]
    public string Visible { get; set; }

    /// <summary>
    /// True, if the channel is configured completely.
    /// </summary>
    [XmlAttribute("ready_config")]
    public string ReadyConfig { get; set; }

    /// <summary>
    /// True, if the channel may be operated.
    /// </summary>
    [XmlAttribute("operate")]
    public string Operate { get; set; }

    /// <summary>
    /// Compares the describing properties (address, name, ise id, type, direction and index) with those of another channel.
    /// </summary>
    /// <param name="other">The channel to compare with.</param>
    /// <returns>True, if the channels agree.</returns>
    public bool Compare(DevicelistChannel other)
    {
        if (other == null)
        {
            return false;
        }

        return string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase)
               && string.Equals(Name, other.Name, StringComparison.Ordinal)
               && string.Equals(IseId, other.IseId, StringComparison.Ordinal)
               && string.Equals(Type, other.Type, StringComparison.Ordinal)
               && string.Equals(Direction, other.Direction, StringComparison.OrdinalIgnoreCase)
               && string.Equals(Index, other.Index, StringComparison.Ordinal);
    }
}
