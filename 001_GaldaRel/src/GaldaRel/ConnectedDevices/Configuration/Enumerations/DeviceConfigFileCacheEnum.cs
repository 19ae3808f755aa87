namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The files of the device configuration file cache.
/// </summary>
public enum DeviceConfigFileCacheEnum
{
    HConnectDeviceList,
    StateList,
    FunctionList,
    RoomList,
    ProgramList,
    SysvarList,
    HueDevicelist
}
