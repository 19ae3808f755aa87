using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A channel assigned to a function.
/// </summary>
public class FunctionChannel
{
    /// <summary>
    /// The ise id of the channel.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }
}
