namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Sends Pushover notifications.
/// </summary>
public interface IPushoverApiClient
{
    /// <summary>
    /// Sends a Pushover message with the application token to the user (or the user's device); true when Pushover accepted it.
    /// </summary>
    Task<bool> SendMessageAsync(string applicationToken, string userKey, string message, int priority,
        string url, string urlTitle, string device, string title, string sound);
}
