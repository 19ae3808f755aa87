using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A device with its requested master values.
/// </summary>
public class MasterValueListDevice
{
    /// <summary>
    /// The ise id of the device.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }

    /// <summary>
    /// The requested master values.
    /// </summary>
    [XmlElement("mastervalue")]
    public List<MasterValue> MasterValues { get; set; } = new();
}
