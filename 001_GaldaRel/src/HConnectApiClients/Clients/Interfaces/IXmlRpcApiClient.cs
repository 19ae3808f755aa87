namespace HConnectApiClients.Clients.Interfaces;

/// <summary>
/// Posts XML-RPC method calls to a CCU.
/// </summary>
public interface IXmlRpcApiClient
{
    /// <summary>
    /// Posts the XML-RPC method call <paramref name="xml"/> to <paramref name="url"/> (HTTP basic authorization
    /// when <paramref name="authorizationUsername"/> is set).
    /// </summary>
    /// <returns>The response body; "UNAUTHORIZED" when the CCU rejects the authorization; "UNAVAILABLE" when
    /// the interface does not accept connections on init/de-init (<paramref name="isInitOrDeInit"/>); null when the call failed.</returns>
    Task<string> PostAsync(string url, string authorizationUsername, string authorizationPassword, string xml,
        IDictionary<string, string> additionalHeaders, int timeoutMilliseconds, bool isInitOrDeInit,
        bool enableTrace = false, string traceIdentifier = "");
}
