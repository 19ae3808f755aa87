/*
 * Holds Alexa Event Gateway tokens in memory in a two-level concurrent map: username, then
 * connected account id, then a token copy. UpdateToken builds a new
 * HConnectAlexaEventgatewayAccessToken from the given token's fields. UpdateTokens routes each
 * entry through UpdateToken and maps a null account id to 0; GetToken looks up with the same 0
 * default, so writes and reads meet on the same key. Nothing here checks expiry.
 */
using System.Collections.Concurrent;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.DependencyInjection.Attributes;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

/// <summary>
/// Caches the Alexa Event Gateway access tokens per user (case-insensitive) and connected account.
/// A missing connected account id means the account 0.
/// </summary>
[AutoRegisterSingleton(typeof(IConnectedAccountTokenCache))]
public class ConnectedAccountTokenCache : IConnectedAccountTokenCache
{
    /// <summary>
    /// The outer comparer is OrdinalIgnoreCase, so "Anna" and "anna" share one inner map.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<int, HConnectAlexaEventgatewayAccessToken>> _tokens = new(StringComparer.OrdinalIgnoreCase);

    public void UpdateToken(string username, int connectedAccountId, AlexaEventgatewayAccessToken token)
    {
        // A null or empty username, or a null token, is ignored without any signal.
        if (string.IsNullOrEmpty(username) || token == null)
            return;

        // The inner map is created on the first token for the user.
        var accountTokens = _tokens.GetOrAdd(username, _ => new ConcurrentDictionary<int, HConnectAlexaEventgatewayAccessToken>());
        // The indexer replaces any earlier token stored for the same account id.
        accountTokens[connectedAccountId] = new HConnectAlexaEventgatewayAccessToken
        {
            Username = username,
            ConnectedAccountId = connectedAccountId,
            AccessToken = token.AccessToken,
            RefreshToken = token.RefreshToken,
            AccessTokenExpires = token.AccessTokenExpires,
            ClientId = token.ClientId,
            ClientSecret = token.ClientSecret
        };
    }

    public void UpdateTokens(string username, List<HConnectAlexaEventgatewayAccessToken> tokens)
    {
        // A null list is treated as empty.
        foreach (var token in tokens ?? new List<HConnectAlexaEventgatewayAccessToken>())
            UpdateToken(username, token.ConnectedAccountId ?? 0, token);
    }

    /// <summary>
    /// Returns a sorted list snapshot, e.g. accounts 2 and 0 come back as 0, 2. An unknown user or
    /// an empty username gives an empty sequence.
    /// </summary>
    public IEnumerable<HConnectAlexaEventgatewayAccessToken> GetTokens(string username) =>
        !string.IsNullOrEmpty(username) && _tokens.TryGetValue(username, out var accountTokens)
            ? accountTokens.Values.OrderBy(t => t.ConnectedAccountId).ToList()
            : Enumerable.Empty<HConnectAlexaEventgatewayAccessToken>();

    /// <summary>
    /// Finds the stored token (the token manager validates it)
    /// </summary>
    public bool GetToken(string username, int? connectedAccountId, out AlexaEventgatewayAccessToken accessToken, out TokenFailure tokenFailure)
    {
        accessToken = null;
        // Every false return reports NotFound, because that value is set before any check.
        tokenFailure = TokenFailure.NotFound;

        if (string.IsNullOrEmpty(username) || !_tokens.TryGetValue(username, out var accountTokens) || !accountTokens.TryGetValue(connectedAccountId ?? 0, out var token))
            return false;

        // Returns the stored object itself, not a copy.
        accessToken = token;
        tokenFailure = TokenFailure.None;
        return true;
    }
}
