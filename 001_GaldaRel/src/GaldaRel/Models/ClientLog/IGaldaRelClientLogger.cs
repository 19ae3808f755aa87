namespace GaldaRel.Models.ClientLog;

/// <summary>
/// Writes entries of one category and event type to the client log of one client.
/// </summary>
public interface IGaldaRelClientLogger
{
    // TODO(area F): members (see the callers)
}
