namespace GaldaRel.NetConfig;

/// <summary>
/// The category of a client log entry.
/// </summary>
public enum LogEntryCategoryEnum
{
    /// <summary>
    /// Debug is the only value, so an unset category field reads as Debug.
    /// </summary>
    Debug
}
