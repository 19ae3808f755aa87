namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// The datapoint types whose values are kept in the state cache.
/// </summary>
public enum PersistedDeviceChannelDatapointType
{
    // TODO(area C): members and values beyond those the callers use
}
