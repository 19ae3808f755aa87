namespace GaldaRel.NetConfig;

/// <summary>
/// The changes of a client configuration.
/// </summary>
public class ConfigurationChanges
{
    // TODO(area F): members and implementation (see the callers)
}
