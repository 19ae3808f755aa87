using System.Collections.Concurrent;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.DependencyInjection.Attributes;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

/// <summary>
/// Remembers the users (and connected accounts) known to have no Alexa Event Gateway access token, until a token is stored for them.
/// A missing connected account id means the account 0.
/// </summary>
[AutoRegisterSingleton(typeof(IUsersWithoutTokenCache))]
public class UsersWithoutTokenCache : IUsersWithoutTokenCache
{
    private readonly ConcurrentDictionary<(string Username, int ConnectedAccountId), DateTime> _usersWithoutToken = new();

    private static (string Username, int ConnectedAccountId) Key(string username, int? connectedAccountId) => ((username ?? string.Empty).ToLowerInvariant(), connectedAccountId ?? 0);

    public bool IsKnownToHaveNoAccessToken(string username, int? connectedAccountId) => _usersWithoutToken.ContainsKey(Key(username, connectedAccountId));

    public void Add(string username, int? connectedAccountId) => _usersWithoutToken[Key(username, connectedAccountId)] = DateTime.UtcNow;

    public void Remove(string username, int connectedAccountId) => _usersWithoutToken.TryRemove(Key(username, connectedAccountId), out _);
}
