using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The installed version of the XML-API add-on (version.cgi).
/// </summary>
[XmlRoot("version")]
public class XmlApiVersion
{
    /// <summary>
    /// The version text (e.g. 1.20 or 2.3).
    /// </summary>
    [XmlText]
    public string Value { get; set; }
}
