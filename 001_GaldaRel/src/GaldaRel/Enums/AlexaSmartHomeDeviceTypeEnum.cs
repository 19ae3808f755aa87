namespace GaldaRel.Enums;

/// <summary>
/// What an Alexa smart home device stands for on the CCU.
/// </summary>
public enum AlexaSmartHomeDeviceTypeEnum
{
    RealDevice,
    SysvarDevice,
    ControlSysvarDevice,
    DeviceDiscoveryDevice,
    DoorbellEventSourceDevice,
    ProgramDevice,
    VirtualHueDevice,
    VirtualEntertainmentDevice
}
