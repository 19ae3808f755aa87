namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The format of a device configuration stream.
/// </summary>
public enum DeviceConfigStreamTypeEnum
{
    // TODO(area D): members and values beyond those the callers use
    None,
    Xml,
    Json,
    Rega
}
