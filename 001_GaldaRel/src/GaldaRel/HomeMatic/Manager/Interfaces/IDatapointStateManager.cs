namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// Holds the current datapoint values of the devices of the gateways' users.
/// </summary>
public interface IDatapointStateManager
{
    // TODO(area C): members (see the callers)
}
