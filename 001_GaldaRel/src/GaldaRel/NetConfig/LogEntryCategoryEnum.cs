namespace GaldaRel.NetConfig;

/// <summary>
/// The category of a client log entry.
/// </summary>
public enum LogEntryCategoryEnum
{
    // TODO(area F): members and values beyond those the callers use
    Debug
}
