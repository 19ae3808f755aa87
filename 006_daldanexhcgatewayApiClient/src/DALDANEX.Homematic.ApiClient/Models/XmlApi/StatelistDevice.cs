using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A device of the state list.
/// </summary>
public class StatelistDevice
{
    /// <summary>
    /// The ise id of the device.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// True, if the device is not reachable.
    /// </summary>
    [XmlAttribute("unreach")]
    public string Unreachable { get; set; }

    /// <summary>
    /// True, if the device was not reachable and the message was not confirmed yet.
    /// </summary>
    [XmlAttribute("sticky_unreach")]
    public string StickyUnreachable { get; set; }

    /// <summary>
    /// True, if a configuration of the device is pending.
    /// </summary>
    [XmlAttribute("config_pending")]
    public string ConfigurationPending { get; set; }

    /// <summary>
    /// The channels of the device.
    /// </summary>
    [XmlElement("channel")]
    public List<StatelistChannel> Channels { get; set; } = new();
}
