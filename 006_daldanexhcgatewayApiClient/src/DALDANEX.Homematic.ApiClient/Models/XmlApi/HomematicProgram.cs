using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A program of the CCU.
/// </summary>
public class HomematicProgram
{
    /// <summary>
    /// The id of the program.
    /// </summary>
    [XmlAttribute("id")]
    public string Id { get; set; }

    /// <summary>
    /// The name of the program.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }
}
