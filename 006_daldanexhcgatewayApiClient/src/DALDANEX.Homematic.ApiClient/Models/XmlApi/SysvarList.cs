using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The system variables of the CCU (sysvarlist.cgi).
/// </summary>
[XmlRoot("systemVariables")]
public class SysvarList
{
    /// <summary>
    /// All system variables.
    /// </summary>
    [XmlElement("systemVariable")]
    public List<Systemvariable> SystemVariables { get; set; } = new();
}
