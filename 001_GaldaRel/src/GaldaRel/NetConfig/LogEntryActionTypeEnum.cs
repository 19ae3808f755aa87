namespace GaldaRel.NetConfig;

/// <summary>
/// The action a client log entry describes.
/// </summary>
public enum LogEntryActionTypeEnum
{
    /// <summary>
    /// The values take 0 and 1 in declaration order, so reordering them changes their numbers.
    /// </summary>
    DeviceDiscovery,
    CreateDevicelist
}
