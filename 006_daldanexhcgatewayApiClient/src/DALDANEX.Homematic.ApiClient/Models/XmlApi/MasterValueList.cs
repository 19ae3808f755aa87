using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The master (configuration) values of the requested devices (mastervalue.cgi).
/// </summary>
[XmlRoot("mastervalue")]
public class MasterValueList
{
    /// <summary>
    /// The requested devices.
    /// </summary>
    [XmlElement("device")]
    public List<MasterValueListDevice> MasterValueListDevices { get; set; } = new();
}
