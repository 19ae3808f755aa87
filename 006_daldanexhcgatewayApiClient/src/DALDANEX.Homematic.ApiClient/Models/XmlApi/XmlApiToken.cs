using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A token of the XML-API add-on 2.x, as listed by tokenlist.cgi and answered by tokenregister.cgi.
/// </summary>
[XmlRoot("token")]
public class XmlApiToken
{
    /// <summary>
    /// The description given when the token was registered.
    /// </summary>
    [XmlAttribute("desc")]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// The token, used as sid of the XML-API requests.
    /// </summary>
    [XmlText]
    public string Token { get; set; }
}
