namespace GaldaRel.Homematic.Entities;

/// <summary>
/// The values of a device before an action was executed on it.
/// </summary>
public class DeviceActionOldValue
{
    // TODO(area C): members and implementation (see the callers)
}
