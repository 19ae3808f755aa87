namespace GaldaRel.Enums;

/// <summary>
/// The parts of the application observed by the application alive watchdog.
/// </summary>
public enum ApplicationAliveParts
{
    // TODO(area F): members and values beyond those the callers use
    XmlRpcMessageHandler
}
