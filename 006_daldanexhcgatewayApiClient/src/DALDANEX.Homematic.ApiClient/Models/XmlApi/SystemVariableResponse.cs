using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The answer of sysvar.cgi for the requested system variable.
/// </summary>
[XmlRoot("systemVariables")]
public class SystemVariableResponse
{
    /// <summary>
    /// The requested system variables with their values.
    /// </summary>
    [XmlElement("systemVariable")]
    public List<Systemvariable> Values { get; set; } = new();
}
