namespace GaldaRel.Homematic.Api;

/// <summary>
/// Holds the names of unreachable devices. The list is empty, not null, after construction.
/// </summary>
public class HomematicSystemStateRepository
{
    /// <summary>
    /// Gets or sets the unreachable devices.
    /// </summary>
    /// <value>The unreachable devices.</value>
    public List<string> UnreachableDevices;

    /// <summary>
    /// Initializes a new instance of the <see cref="HomematicSystemStateRepository"/> class.
    /// </summary>
    public HomematicSystemStateRepository()
    {
        UnreachableDevices = new List<string>();
    }
}
