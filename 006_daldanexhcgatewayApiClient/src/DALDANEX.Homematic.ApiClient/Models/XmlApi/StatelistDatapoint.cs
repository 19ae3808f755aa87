using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A datapoint of the state list.
/// </summary>
public class StatelistDatapoint
{
    /// <summary>
    /// The full name of the datapoint (interface.address.type).
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// The type of the datapoint (e.g. STATE, LEVEL).
    /// </summary>
    [XmlAttribute("type")]
    public string Type { get; set; }

    /// <summary>
    /// The ise id of the datapoint.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The current value.
    /// </summary>
    [XmlAttribute("value")]
    public string Value { get; set; }

    /// <summary>
    /// The numeric value type (2 bool, 4 float, 16 integer, 20 string).
    /// </summary>
    [XmlAttribute("valuetype")]
    public string ValueType { get; set; }

    /// <summary>
    /// The unit of the value.
    /// </summary>
    [XmlAttribute("valueunit")]
    public string ValueUnit { get; set; }

    /// <summary>
    /// The time of the last change (unix seconds).
    /// </summary>
    [XmlAttribute("timestamp")]
    public string Timestamp { get; set; }

    /// <summary>
    /// The allowed operations (1 read, 2 write, 4 event).
    /// </summary>
    [XmlAttribute("operations")]
    public string Operations { get; set; }
}
