namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The HTTP method of a device configuration request.
/// </summary>
public enum HttpClientMethodEnum
{
    Unknown,
    Get,
    Post
}
