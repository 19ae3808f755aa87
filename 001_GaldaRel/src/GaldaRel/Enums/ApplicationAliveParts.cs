namespace GaldaRel.Enums;

/// <summary>
/// The parts of the application observed by the application alive watchdog.
/// </summary>
public enum ApplicationAliveParts
{
    XmlRpcMessageHandler
}
