namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// A request for one device configuration of type <typeparamref name="T"/> from the CCU.
/// </summary>
public class DeviceConfig<T> : IDeviceConfig
{
    // TODO(area D): members and implementation (see the callers)
}
