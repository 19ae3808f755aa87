namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// The version of the XML-API add-on installed on the CCU.
/// </summary>
public class XmlApiVersionModel
{
    // TODO(area D): members and implementation (see the callers)
}
