using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The tokens registered at the XML-API add-on 2.x (tokenlist.cgi).
/// </summary>
[XmlRoot("tokenList")]
public class XmlApiTokenList
{
    /// <summary>
    /// The registered tokens.
    /// </summary>
    [XmlElement("token")]
    public List<XmlApiToken> Tokens { get; set; } = new();
}
