using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A function with the channels assigned to it.
/// </summary>
public class Function
{
    /// <summary>
    /// The name of the function.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// The channels of the function.
    /// </summary>
    [XmlElement("channel")]
    public List<FunctionChannel> Channels { get; set; } = new();
}
