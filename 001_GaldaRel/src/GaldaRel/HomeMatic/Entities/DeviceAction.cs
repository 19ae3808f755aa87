namespace GaldaRel.Homematic.Entities;

/// <summary>
/// An action requested for a device: the request, its instance and parameters, resolved against the gateway.
/// </summary>
public class DeviceAction
{
    // TODO(area B): members and implementation (see the callers)
}
