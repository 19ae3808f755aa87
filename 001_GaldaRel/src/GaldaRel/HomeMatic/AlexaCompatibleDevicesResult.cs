namespace GaldaRel.Homematic;

/// <summary>
/// The Alexa compatible devices created from the devices of a CCU.
/// </summary>
public class AlexaCompatibleDevicesResult
{
    // TODO(area D): members and implementation (see the callers)
}
