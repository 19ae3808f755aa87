namespace GaldaRel.ConnectedDevices.Configuration.Models;

/// <summary>
/// A request for one device configuration from the CCU.
/// </summary>
public interface IDeviceConfig
{
    // TODO(area D): members (see the callers)
}
