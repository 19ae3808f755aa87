namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The state of the device configuration streams read from the CCU.
/// </summary>
public enum DeviceConfigStreamStateEnum
{
    // TODO(area D): members and values beyond those the callers use
    Success,
    Successfull = Success,
    Failure
}
