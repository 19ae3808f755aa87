namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Triggers IFTTT events.
/// </summary>
public interface IIftttApiClient
{
    /// <summary>
    /// Triggers the IFTTT webhook event with up to three values; true when IFTTT accepted it.
    /// </summary>
    Task<bool> TriggerEventAsync(string apiKey, string eventname, string value1, string value2, string value3);
}
