using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A device of the device list.
/// </summary>
public class DevicelistDevice
{
    /// <summary>
    /// The name of the device.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// The serial number (address) of the device.
    /// </summary>
    [XmlAttribute("address")]
    public string Address { get; set; }

    /// <summary>
    /// The ise id of the device.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The interface of the device (e.g. BidCos-RF, HmIP-RF).
    /// </summary>
    [XmlAttribute("interface")]
    public string Interface { get; set; }

    /// <summary>
    /// The type of the device (e.g. HM-LC-Sw1-Pl).
    /// </summary>
    [XmlAttribute("device_type")]
    public string DeviceType { get; set; }

    /// <summary>
    /// The channels of the device.
    /// </summary>
    [XmlElement("channel")]
    public List<DevicelistChannel> Channels { get; set; } = new();
}
