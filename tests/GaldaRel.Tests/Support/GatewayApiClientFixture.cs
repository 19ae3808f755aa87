using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Nodes;
using DALDANEX.ApiClient.Extensions;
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
    public const string Username = "selfhosted@galdarel.local";

    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private readonly ServiceProvider _provider;

    public GatewayApiClientFixture()
    {
        var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                                                      .AddJsonFile("appsettings.json").AddJsonFile("appsettings.Test.json").Build();
        TokenSecurity.Initialize(configuration, "TokenSecurity");
        Token = new TokenService<PortalRole>().CreateToken(Guid.NewGuid(), 30, []);

        // UseApiClient registers its shared services once per process (static flags): start from a fresh state
        foreach (var flag in typeof(ServiceCollectionExtensions).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                                                                 .Where(f => f.FieldType == typeof(bool)))
        {
            flag.SetValue(null, false);
        }

        var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        });
        _provider = services.UseGatewayApiClient().BuildServiceProvider();
        Client = _provider.GatewayApiClient();
    }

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
        Assert.True(await Client.UpdateAlexaEventgatewayAccessTokenAsync(Request(host), Username, token, "refresh", "client", "secret", DateTime.UtcNow.AddHours(1), null));
        return token;
    }

    /// <summary>
    /// The events the Event Gateway stand-in received with the token (all names if none given), once there are at least
    /// <paramref name="count"/>; with count 0 at once.
    /// </summary>
    public static async Task<List<JsonNode>> EventsAsync(string token, string? name = null, int count = 1)
    {
        using var http = new HttpClient();
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var events = JsonNode.Parse(await http.GetStringAsync("http://127.0.0.1:8210/standin/events"))!.AsArray()
                                 .Where(e => (string?)e!["token"] == token && (name == null || (string?)e["name"] == name)).Select(e => e!).ToList();
            if (events.Count >= count)
            {
                return events;
            }

            Assert.True(stopwatch.Elapsed < Timeout, $"{count} {name} with the token not received");
            await Task.Delay(100);
        }
    }

    public void Dispose() => _provider.Dispose();
}
