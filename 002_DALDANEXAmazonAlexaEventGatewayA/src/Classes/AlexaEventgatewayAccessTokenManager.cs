/*
 * Stores Alexa event gateway access tokens per username and connected account in one cache, and
 * tracks accounts that lack a usable token in a second cache. Each update writes the token into
 * the token cache and then removes the same username and id from the no-token cache, so a fresh
 * token clears an earlier negative entry. A lookup checks the no-token cache first, then reads and
 * validates the stored token, and adds the account to the no-token cache when either step fails.
 * The update and id-listing methods turn a null connected account id into 0, while lookups pass
 * the nullable id through unchanged.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

[AutoRegisterSingleton(typeof(IAlexaEventgatewayAccessTokenManager))]
public class AlexaEventgatewayAccessTokenManager : BaseDiServiceLoggable, IAlexaEventgatewayAccessTokenManager
{
    public AlexaEventgatewayAccessTokenManager(IServiceProvider serviceProvider, IUsersWithoutTokenCache usersWithoutTokenCache, IConnectedAccountTokenCache connectedAccountTokenCache)
        : base(serviceProvider)
    {
        UsersWithoutTokenCache = usersWithoutTokenCache ?? throw new ArgumentNullException(nameof(usersWithoutTokenCache));
        ConnectedAccountTokenCache = connectedAccountTokenCache ?? throw new ArgumentNullException(nameof(connectedAccountTokenCache));
    }

    private IUsersWithoutTokenCache UsersWithoutTokenCache { get; }

    private IConnectedAccountTokenCache ConnectedAccountTokenCache { get; }

    /// <summary>
    /// The checks run in order. A null token or an empty access token string gives Invalid.
    /// Otherwise an expiry earlier than the current UTC time gives Expired. The result is true only
    /// when the outcome is None.
    /// </summary>
    private static bool ValidateToken(AlexaEventgatewayAccessToken token, out TokenFailure tokenFailure)
    {
        if (string.IsNullOrEmpty(token?.AccessToken))
            tokenFailure = TokenFailure.Invalid;
        else if (token.AccessTokenExpires < DateTime.UtcNow)
            tokenFailure = TokenFailure.Expired;
        else
            tokenFailure = TokenFailure.None;

        return tokenFailure == TokenFailure.None;
    }

    /// <summary>
    /// The conversion to AlexaEventgatewayAccessToken happens before either cache is touched. The
    /// token cache write comes before the removal from the no-token cache.
    /// </summary>
    public void UpdateToken(HConnectAlexaEventgatewayAccessToken accessToken)
    {
        var username = accessToken.Username;
        var connectedAccountId = accessToken.ConnectedAccountId ?? 0;
        var token = (AlexaEventgatewayAccessToken)accessToken;

        ConnectedAccountTokenCache.UpdateToken(username, connectedAccountId, token);
        UsersWithoutTokenCache.Remove(username, connectedAccountId);
    }

    public bool IsAccountKnownToHaveNoToken(string username, int? connectedAccountId) => UsersWithoutTokenCache.IsKnownToHaveNoAccessToken(username, connectedAccountId);

    /// <summary>
    /// A null collection is ignored. Entries with a null or empty username are dropped. The rest
    /// are grouped so that each user's tokens reach the token cache in one call, and then each of
    /// that user's account ids is removed from the no-token cache.
    /// </summary>
    public void UpdateTokens(ICollection<HConnectAlexaEventgatewayAccessToken> accessTokens)
    {
        if (accessTokens == null)
            return;

        var accessTokenGroups = accessTokens.Where(t => !string.IsNullOrEmpty(t.Username))
                                            .GroupBy(g => g.Username);

        foreach (var group in accessTokenGroups)
        {
            var username = group.Key;
            var connectedAccountTokens = group.ToList();
            ConnectedAccountTokenCache.UpdateTokens(username, connectedAccountTokens);

            foreach (var toUpdateToken in connectedAccountTokens)
                UsersWithoutTokenCache.Remove(username, toUpdateToken.ConnectedAccountId ?? 0);
        }
    }

    public IEnumerable<int> ConnectedAccountIds(string username) => ConnectedAccountTokenCache.GetTokens(username).Select(t => t.ConnectedAccountId ?? 0);

    public bool TryGetEventGatewayAccessToken(string username, int? connectedAccountId, out AlexaEventgatewayAccessToken accessToken, out TokenFailure tokenFailure)
    {
        accessToken = null;

        if (UsersWithoutTokenCache.IsKnownToHaveNoAccessToken(username, connectedAccountId))
        {
            tokenFailure = TokenFailure.NotFound;
            return false;
        }

        // If GetToken fails, its own failure is returned. If it succeeds, ValidateToken overwrites
        // the failure, so an expired stored token reports Expired. In both cases the account is
        // added to the no-token cache, and later calls stop at the check above with NotFound for
        // as long as that cache reports the account.
        if (!ConnectedAccountTokenCache.GetToken(username, connectedAccountId, out accessToken, out tokenFailure) || !ValidateToken(accessToken, out tokenFailure))
        {
            UsersWithoutTokenCache.Add(username, connectedAccountId);

            return false;
        }

        tokenFailure = TokenFailure.None;
        return true;
    }
}
