namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// Remembers the users (and connected accounts) known to have no Alexa Event Gateway access token.
/// </summary>
public interface IUsersWithoutTokenCache
{
    bool IsKnownToHaveNoAccessToken(string username, int? connectedAccountId);

    void Add(string username, int? connectedAccountId);

    void Remove(string username, int connectedAccountId);
}
