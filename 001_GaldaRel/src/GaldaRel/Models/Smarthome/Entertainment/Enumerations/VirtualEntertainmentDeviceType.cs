namespace GaldaRel.Models.Smarthome.Entertainment.Enumerations;

/// <summary>
/// The kind of a virtual entertainment device.
/// </summary>
public enum VirtualEntertainmentDeviceType
{
    Kodi,
    LGHubApi
}
