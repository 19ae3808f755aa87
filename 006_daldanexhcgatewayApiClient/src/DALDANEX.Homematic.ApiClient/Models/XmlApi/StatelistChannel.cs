using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A channel of the state list.
/// </summary>
public class StatelistChannel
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
    /// The ise id of the channel.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// True, if the channel is visible.
    /// </summary>
    [XmlAttribute("visible")]
    public string Visible { get; set; }

    /// <summary>
    /// True, if the channel may be operated.
    /// </summary>
    [XmlAttribute("operate")]
    public string Operate { get; set; }

    /// <summary>
    /// The datapoints of the channel.
    /// </summary>
    [XmlElement("datapoint")]
    public List<StatelistDatapoint> Datapoints { get; set; } = new();
}
