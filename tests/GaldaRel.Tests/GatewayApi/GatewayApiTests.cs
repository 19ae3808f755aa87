using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Extensions;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Models;
using DALDANEX.Homematic.ApiClient.Enumerations;
using DALDANEX.WebHost.Classes;
using GaldaRel.Tests.Rpc;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace GaldaRel.Tests.GatewayApi;

/// <summary>
/// The project's own GatewayApiClient (006) against the started program, with a token of the program's token code (008
/// TokenService, the configured TokenSecurity secret). The test's default HttpClient trusts the program's self-signed
/// certificate (Reconnect uses the client's own trusted HttpClient).
/// </summary>
public sealed class GatewayApiClientFixture : IDisposable
{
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

    public void Dispose() => _provider.Dispose();
}

[Collection(SystemCollection.Name)]
public class GatewayApiTests(SystemFixture system, GatewayApiClientFixture fixture) : IClassFixture<GatewayApiClientFixture>
{
    private const string Username = "selfhosted@galdarel.local";
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private readonly IGatewayApiClient _client = fixture.Client;

    private GaldaRelHostFixture Gateway => system.Gateway;

    [Fact]
    public async Task ValidScopesAndProgramsOfTheCcu()
    {
        await DiscoveredAsync();

        Assert.Equal(["Eltern"], (await _client.GetValidScopesAsync(Request()))!.ValidScopes);
        Assert.Equal([(960, "Alles aus"), (961, "Guten Morgen")], (await _client.GetHomematicProgramsAsync(Request()))!.Select(p => (p.Id, p.Name)));
    }

    [Fact]
    public async Task StoredEventGatewayTokenCarriesTheChangeReportOfASwitchedCcuValue()
    {
        await DiscoveredAsync();
        var token = await StoreTokenAsync();

        var value = system.StandIns.Ccu.GetValue(1011) == "true" ? "false" : "true";
        using var http = new HttpClient();
        (await http.GetAsync($"http://{system.StandIns.CcuHost}:{system.StandIns.Ccu.XmlApiPort}/addons/xmlapi/statechange.cgi?ise_id=1011&new_value={value}")).EnsureSuccessStatusCode();

        var changeReport = (await EventsAsync(token, "ChangeReport")).Single();
        Assert.Equal(202, (int)changeReport["status"]!);
        Assert.StartsWith("LEQ0000001", (string?)changeReport["endpointId"]);
    }

    [Fact]
    public async Task ExposedDevicesAndADeletedDeviceReachTheEventGateway()
    {
        await DiscoveredAsync();
        var token = await StoreTokenAsync();

        var exposed = await _client.ExposeDevicesAsync(Request(), "Portal");
        Assert.Equal(ExposeDevicesStatus.Success, exposed.Status);
        Assert.True(exposed.NumberOfExposedDevices > 0);
        Assert.All(await EventsAsync(token, "AddOrUpdateReport"), e => Assert.Equal(202, (int)e["status"]!));

        var deleted = await _client.DeleteDeviceAsync(Request(), "", false, "LEQ0000001");
        Assert.Equal((DeleteDeviceRequestStatus.AllDeleted, 1), (deleted.Status, deleted.NumberOfDeletedDevices));
        var deleteReport = (await EventsAsync(token, "DeleteReport")).Single();
        Assert.StartsWith("LEQ0000001", (string?)deleteReport["body"]!["event"]!["payload"]!["endpoints"]![0]!["endpointId"]);
    }

    [Fact]
    public async Task DeletableDevicesAndDoorbellDatapointsOfTheCcu()
    {
        await DiscoveredAsync();

        Assert.Contains((await _client.DeletableDevicesAsync(Request()))!, d => (d.ApplianceId, d.Devicenames) == ("LEQ0000001:1_1", "Stehlampe Wohnzimmer"));
        Assert.Equal([("Klingel Haustür", "LEQ0000005:1", "PRESS_SHORT"), ("Klingel Haustür", "LEQ0000005:1", "PRESS_LONG")],
                     (await _client.GetDoorbellEventSourceDatapoints(Request())).Select(d => (d.DeviceName, d.ChannelAddress, d.DatapointType)));
    }

    [Fact]
    public async Task InitializeAndReconnectRegisterTheEventInterfacesOnTheCcuAgain()
    {
        await DiscoveredAsync();
        RpcEventTests.ForgetCallbacks(system.StandIns.Ccu, Gateway);

        Assert.Equal(InitializeGatewayStatus.Success, (await _client.InitializeGatewayAsync(Request(), Username)).Status);
        Assert.True(Registered());

        RpcEventTests.ForgetCallbacks(system.StandIns.Ccu, Gateway);
        Assert.True(await _client.ReconnectAsync(GatewayApiRequest.Create().ForGatewayUrl(BaseUrl)));
        Assert.True(Registered());

        bool Registered() => system.StandIns.Ccu.Callbacks["BidCos-RF"].Keys.Any(u => u.Contains($":{Gateway.RpcPort}/"));
    }

    [Fact]
    public async Task XmlApiAuthorizationIsTheGatewayTokenOfTheCcu()
    {
        var ccu = system.StandIns.Ccu;

        var result = await _client.AddXmlApiAuthorizationAsync(Request(), $"http://{system.StandIns.CcuHost}/pages/index.htm?sid={ccu.WebUiSessionId}");

        Assert.Equal(XmlApiResultStatus.Ok, result.Status);
        Assert.Equal("HConnectXmlApi", ccu.Tokens[Encoding.UTF8.GetString(Convert.FromBase64String(result.XmlApiAuthorization))]);
    }

    [Theory]
    [InlineData("valid", null, HttpStatusCode.BadRequest)]
    [InlineData("valid", "unknown@galdarel.local", HttpStatusCode.NotFound)]
    [InlineData(null, Username, HttpStatusCode.Unauthorized)]
    [InlineData("not-a-token", Username, HttpStatusCode.Unauthorized)]
    public async Task RequestWithoutUserOrConnectedCcuOrValidTokenIsRefused(string? token, string? user, HttpStatusCode expected)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "/Gateway/Alexa/DeletableDevices");
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token == "valid" ? fixture.Token : token);
        }
        if (user != null)
        {
            request.Headers.Add("GW-USER", user);
        }

        using var response = await Gateway.Main.SendAsync(request);

        Assert.Equal(expected, response.StatusCode);
    }

    private string BaseUrl => $"https://127.0.0.1:{Gateway.MainPort}";

    private GatewayApiRequest Request() => GatewayApiRequest.Create().ForGatewayUrl(BaseUrl).WithAccessToken(fixture.Token).WithUserContext(Username);

    private Task DiscoveredAsync() => RpcEventTests.WaitForOutputAsync(Gateway, 0, "Finished DeviceDiscovery successfully");

    /// <summary>
    /// Stores a new event gateway token of the user (valid for an hour) through the API and returns it.
    /// </summary>
    private async Task<string> StoreTokenAsync()
    {
        var token = $"gwapi-{Guid.NewGuid():N}";
        Assert.True(await _client.UpdateAlexaEventgatewayAccessTokenAsync(Request(), Username, token, "refresh", "client", "secret", DateTime.UtcNow.AddHours(1), null));
        return token;
    }

    /// <summary>
    /// The events of a name the Event Gateway stand-in received with the token, once there is one.
    /// </summary>
    private static async Task<List<JsonNode>> EventsAsync(string token, string name)
    {
        using var http = new HttpClient();
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var events = JsonNode.Parse(await http.GetStringAsync("http://127.0.0.1:8210/standin/events"))!.AsArray()
                                 .Where(e => (string?)e!["token"] == token && (string?)e["name"] == name).Select(e => e!).ToList();
            if (events.Count > 0)
            {
                return events;
            }

            Assert.True(stopwatch.Elapsed < Timeout, $"no {name} with the token received");
            await Task.Delay(100);
        }
    }
}
