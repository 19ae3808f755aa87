namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The HTTP method of a device configuration request.
/// </summary>
public enum HttpClientMethodEnum
{
    // TODO(area D): members and values beyond those the callers use
    Unknown,
    Get,
    Post
}
