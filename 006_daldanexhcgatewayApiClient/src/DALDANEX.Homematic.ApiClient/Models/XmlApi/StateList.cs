using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The states of all devices, channels and datapoints of the CCU (statelist.cgi).
/// </summary>
[XmlRoot("stateList")]
public class StateList
{
    /// <summary>
    /// All devices with their channels and datapoints.
    /// </summary>
    [XmlElement("device")]
    public List<StatelistDevice> Devices { get; set; } = new();
}
