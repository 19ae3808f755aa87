namespace GaldaRel.Homematic.Manager.Interfaces;

/// <summary>
/// Holds the current datapoint values of the devices of one user.
/// </summary>
public interface IDatapointStateRepository
{
    // TODO(area C): members (see the callers)
}
