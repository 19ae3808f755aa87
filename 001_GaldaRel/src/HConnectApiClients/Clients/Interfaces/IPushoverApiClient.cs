namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Sends Pushover notifications.
/// </summary>
public interface IPushoverApiClient
{
    // TODO(area E): members (see the callers)
}
