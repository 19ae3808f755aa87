using DALDANEX.GaldaRel.ApiClient.Extensions;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Models;
using DALDANEX.WebHost.Classes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// The project's own GatewayApiClient (006) against the started program, with a token of the program's token code (008
/// TokenService, the configured TokenSecurity secret). The test's default HttpClient trusts the program's self-signed
/// certificate (Reconnect uses the client's own trusted HttpClient).
/// </summary>
public sealed class GatewayApiClientFixture : IDisposable
{
    private const string Username = GaldaRelHostFixture.Account;

    private readonly ServiceProvider _provider;

    public GatewayApiClientFixture()
    {
        // Must run before CreateToken, so the token is signed with the configured TokenSecurity
        // secret the program checks.
        TokenSecurity.Initialize(GaldaRelHostFixture.Settings, "TokenSecurity");
        // The token carries no roles.
        Token = new TokenService<PortalRole>().CreateToken(Guid.NewGuid(), 30, []);

        // The API client gets an empty configuration.
        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        // The default named client trusts the program's self-signed certificate.
        services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        });
        _provider = services.UseGatewayApiClient().BuildServiceProvider();
        Client = _provider.GatewayApiClient();
    }

    /// <summary>
    /// Has no members; it only serves as the role type of TokenService.
    /// </summary>
    public enum PortalRole
    {
    }

    public IGatewayApiClient Client { get; }

    public string Token { get; }

    /// <summary>
    /// A request of the self-hosted user to the program's main port with the token.
    /// </summary>
    public GatewayApiRequest Request(GaldaRelHostFixture host)
        => GatewayApiRequest.Create().ForGatewayUrl($"https://127.0.0.1:{host.MainPort}").WithAccessToken(Token).WithUserContext(Username);

    /// <summary>
    /// Stores a new event gateway token of the self-hosted user (valid for an hour) in the program through the API and returns it.
    /// </summary>
    public async Task<string> StoreTokenAsync(GaldaRelHostFixture host)
    {
        var token = $"gwapi-{Guid.NewGuid():N}";
        // Each call stores a new unique token that expires one hour from now.
        Assert.True(await Client.UpdateAlexaEventgatewayAccessTokenAsync(Request(host), Username, token, "refresh", "client", "secret", DateTime.UtcNow.AddHours(1), null));
        return token;
    }

    public void Dispose() => _provider.Dispose();
}
