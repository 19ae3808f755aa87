namespace GaldaRel.NetConfig;

/// <summary>
/// The event a client log entry belongs to.
/// </summary>
public enum LogEntryEventTypeEnum
{
    /// <summary>
    /// The values take 0 and 1 in declaration order, so reordering them changes their numbers.
    /// </summary>
    DeviceDiscovery,
    Devicelist
}
