namespace GaldaRel.Models.Smarthome.Entertainment.Enumerations;

/// <summary>
/// The kind of a virtual entertainment device.
/// </summary>
public enum VirtualEntertainmentDeviceType
{
    // TODO(area C): members and values beyond those the callers use
    Kodi,
    LGHubApi
}
