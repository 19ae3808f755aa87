using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// A room with the channels assigned to it.
/// </summary>
public class Room
{
    /// <summary>
    /// The prefix of a room name that assigns its channels to a scope.
    /// </summary>
    private const string ScopePrefix = "Scope:";

    /// <summary>
    /// The name of the room.
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// True, if the room is no real room but a scope ("Scope:name").
    /// </summary>
    [XmlIgnore]
    public bool IsScope => Name != null && Name.StartsWith(ScopePrefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The channels of the room.
    /// </summary>
    [XmlElement("channel")]
    public List<RoomChannel> Channels { get; set; } = new();
}
