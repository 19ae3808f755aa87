/*
 * Contract for the per-user, per-connected-account token store.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// Caches the Alexa Event Gateway access tokens per user and connected account.
/// </summary>
public interface IConnectedAccountTokenCache
{
    /// <summary>
    /// The connected account id is required here, while GetToken accepts null.
    /// </summary>
    void UpdateToken(string username, int connectedAccountId, AlexaEventgatewayAccessToken token);

    void UpdateTokens(string username, List<HConnectAlexaEventgatewayAccessToken> tokens);

    /// <summary>
    /// Returns every token stored for one user.
    /// </summary>
    IEnumerable<HConnectAlexaEventgatewayAccessToken> GetTokens(string username);

    /// <summary>
    /// Returns false with a failure reason when no token is stored.
    /// </summary>
    bool GetToken(string username, int? connectedAccountId, out AlexaEventgatewayAccessToken accessToken, out TokenFailure tokenFailure);
}
