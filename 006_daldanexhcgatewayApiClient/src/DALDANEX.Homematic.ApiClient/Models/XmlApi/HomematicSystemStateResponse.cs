using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The pending service messages of the CCU (systemNotification.cgi).
/// </summary>
[XmlRoot("systemNotification")]
public class HomematicSystemStateResponse
{
    /// <summary>
    /// The service messages.
    /// </summary>
    [XmlElement("notification")]
    public List<HomematicSystemNotification> Notifications { get; set; } = new();
}
