using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The device list of the CCU as answered by the XML-API add-on (devicelist.cgi) and by the Rega device list script.
/// </summary>
[XmlRoot("deviceList")]
public class DeviceList
{
    /// <summary>
    /// All devices of the CCU.
    /// </summary>
    [XmlElement("device")]
    public List<DevicelistDevice> Devices { get; set; } = new();
}
