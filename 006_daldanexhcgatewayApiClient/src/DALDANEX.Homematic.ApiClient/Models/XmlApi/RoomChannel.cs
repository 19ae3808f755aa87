using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A channel assigned to a room.
/// </summary>
public class RoomChannel
{
    /// <summary>
    /// The ise id of the channel.
    /// </summary>
    [XmlAttribute("ise_id")]
    public string IseId { get; set; }
}
