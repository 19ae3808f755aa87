namespace GaldaRel.NetConfig;

/// <summary>
/// The event a client log entry belongs to.
/// </summary>
public enum LogEntryEventTypeEnum
{
    // TODO(area F): members and values beyond those the callers use
    DeviceDiscovery,
    Devicelist
}
