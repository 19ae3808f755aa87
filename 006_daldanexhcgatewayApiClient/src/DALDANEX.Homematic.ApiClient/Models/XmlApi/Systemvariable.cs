using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A system variable of the CCU.
/// </summary>
public class Systemvariable
{
    /// <summary>
    /// The name of the system variable.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// The ise id of the system variable.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The current value.
    /// </summary>
    [XmlAttribute("value")]
    public string Value { get; set; }
}
