namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Triggers IFTTT events.
/// </summary>
public interface IIftttApiClient
{
    // TODO(area E): members (see the callers)
}
