namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The kinds of device configuration read from the CCU.
/// </summary>
public enum DeviceConfigTypeEnum
{
    None,
    HomematicDevice,
    HomematicApiDevice = HomematicDevice,
    HomematicRegaDevice = HomematicDevice,
    HomematicStateDevice,
    HomematicRoom,
    HomematicTrade,
    HomematicProgram,
    HomematicVariable,
    HueConfiguration
}
