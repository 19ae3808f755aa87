using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A service message of the CCU.
/// </summary>
public class HomematicSystemNotification
{
    /// <summary>
    /// The ise id of the datapoint that raised the message.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The type of the message (e.g. UNREACH, LOWBAT).
    /// </summary>
    [XmlAttribute("type")]
    public string Type { get; set; }
}
