namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The files of the device configuration file cache.
/// </summary>
public enum DeviceConfigFileCacheEnum
{
    // TODO(area D): members and values beyond those the callers use
    HConnectDeviceList,
    StateList,
    FunctionList,
    RoomList,
    ProgramList,
    SysvarList,
    HueDevicelist
}
