namespace GaldaRel.NetConfig;

/// <summary>
/// The action a client log entry describes.
/// </summary>
public enum LogEntryActionTypeEnum
{
    // TODO(area F): members and values beyond those the callers use
    DeviceDiscovery,
    CreateDevicelist
}
