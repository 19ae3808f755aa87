using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A master value of a device.
/// </summary>
public class MasterValue
{
    /// <summary>
    /// The name of the master value (e.g. TEMPERATURE_COMFORT).
    /// </summary>
    [XmlAttribute("name")]
    public string MasterValueName { get; set; }

    /// <summary>
    /// The value.
    /// </summary>
    [XmlAttribute("value")]
    public string MasterValueValue { get; set; }
}
