namespace GaldaRel.Homematic;

/// <summary>
/// A device channel that was not added to the Alexa smart home devices, with the reason.
/// </summary>
public class IgnoredDeviceChannel
{
    // TODO(area C): members and implementation (see the callers)
}
