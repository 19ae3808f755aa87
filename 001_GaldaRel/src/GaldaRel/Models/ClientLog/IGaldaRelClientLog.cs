namespace GaldaRel.Models.ClientLog;

/// <summary>
/// The client log: log entries kept per client for the portal.
/// </summary>
public interface IGaldaRelClientLog
{
    // TODO(area F): members (see the callers)
}
