namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The format of a device configuration stream.
/// </summary>
public enum DeviceConfigStreamTypeEnum
{
    None,
    Xml,
    Json,
    Rega
}
