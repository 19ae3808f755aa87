namespace GaldaRel.Homematic.Entities;

/// <summary>
/// The values of a device action.
/// </summary>
public class DeviceActionValues
{
    // TODO(area B): members and implementation (see the callers)
}
