namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The state of the device configuration streams read from the CCU.
/// </summary>
public enum DeviceConfigStreamStateEnum
{
    Success,
    Successfull = Success,
    Failure
}
