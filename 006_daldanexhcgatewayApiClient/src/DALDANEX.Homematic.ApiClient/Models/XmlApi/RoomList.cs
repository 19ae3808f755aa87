using System.Xml.Serialization;

namespace DALDANEX.Homematic.ApiClient.Models.XmlApi;

/// <summary>
/// The rooms of the CCU (roomlist.cgi).
/// </summary>
[XmlRoot("roomList")]
public class RoomList
{
    /// <summary>
    /// All rooms.
    /// </summary>
    [XmlElement("room")]
    public List<Room> Rooms { get; set; } = new();
}
