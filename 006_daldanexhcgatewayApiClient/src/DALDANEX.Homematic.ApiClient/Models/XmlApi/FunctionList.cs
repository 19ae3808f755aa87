using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The functions (trades) of the CCU (functionlist.cgi).
/// </summary>
[XmlRoot("functionList")]
public class FunctionList
{
    /// <summary>
    /// All functions.
    /// </summary>
    [XmlElement("function")]
    public List<Function> Functions { get; set; } = new();
}
