namespace GaldaRel.Homematic.Api;

/// <summary>
/// Database entry for group channels, that are managed in the virtual room
/// </summary>
public class VirtualRoomGroupDeviceEntry
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the type of the group.
    /// </summary>
    /// <value>
    /// The type of the group.
    /// </value>
    public string GroupType { get; set; }

    /// <summary>
    /// Gets or sets the name of the group.
    /// </summary>
    /// <value>
    /// The name of the group.
    /// </value>
    public string Groupname { get; set; }

    /// <summary>
    /// Gets or sets the name of the channel.
    /// </summary>
    /// <value>
    /// The name of the channel.
    /// </value>
    public string Channelname { get; set; }

    /// <summary>
    /// Gets or sets the group room.
    /// </summary>
    /// <value>
    /// The group room.
    /// </value>
    public string GroupRoom { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [turn on off].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [turn on off]; otherwise, <c>false</c>.
    /// </value>
    public bool TurnOnOff { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [set target temperature].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [set target temperature]; otherwise, <c>false</c>.
    /// </value>
    public bool SetTargetTemperature { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [set percentage].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [set percentage]; otherwise, <c>false</c>.
    /// </value>
    public bool SetPercentage { get; set; }
}
