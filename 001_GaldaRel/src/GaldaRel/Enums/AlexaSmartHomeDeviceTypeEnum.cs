namespace GaldaRel.Enums;

/// <summary>
/// What an Alexa smart home device stands for on the CCU.
/// </summary>
public enum AlexaSmartHomeDeviceTypeEnum
{
    // TODO(area C): members and values beyond those the callers use
    RealDevice,
    SysvarDevice,
    ControlSysvarDevice,
    DeviceDiscoveryDevice,
    DoorbellEventSourceDevice,
    ProgramDevice,
    VirtualHueDevice,
    VirtualEntertainmentDevice
}
