using System.Net;
using System.Net.Http.Headers;
using System.Text;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Models;
using DALDANEX.Homematic.ApiClient.Enumerations;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.GatewayApi;

[Collection(SystemCollection.Name)]
public class GatewayApiTests(SystemFixture system, GatewayApiClientFixture fixture) : IClassFixture<GatewayApiClientFixture>
{
    private const string Username = GaldaRelHostFixture.Account;

    private readonly IGatewayApiClient _client = fixture.Client;

    private GaldaRelHostFixture Gateway => system.Gateway;

    [Fact]
    public async Task ValidScopesAndProgramsOfTheCcu()
    {
        Assert.Equal(["Eltern"], (await _client.GetValidScopesAsync(Request()))!.ValidScopes);
        Assert.Equal([(960, "Alles aus"), (961, "Guten Morgen")], (await _client.GetHomematicProgramsAsync(Request()))!.Select(p => (p.Id, p.Name)));
    }

    [Fact]
    public async Task ExposedDevicesAndADeletedDeviceReachTheEventGateway()
    {
        var token = await fixture.StoreTokenAsync(Gateway);

        // Exposing devices sends an AddOrUpdateReport; awaiting it makes sure it was delivered
        // before the deletion.
        var exposed = await _client.ExposeDevicesAsync(Request(), "Portal");
        Assert.Equal(ExposeDevicesStatus.Success, exposed.Status);
        Assert.True(exposed.NumberOfExposedDevices > 0);
        await system.StandIns.EventsAsync(token, "AddOrUpdateReport");

        // Deleting LEQ0000001 is expected to remove exactly one device and to send a single
        // DeleteReport whose first endpoint id starts with that address.
        var deleted = await _client.DeleteDeviceAsync(Request(), "", false, "LEQ0000001");
        Assert.Equal((DeleteDeviceRequestStatus.AllDeleted, 1), (deleted.Status, deleted.NumberOfDeletedDevices));
        var deleteReport = Assert.Single(await system.StandIns.EventsAsync(token, "DeleteReport"));
        Assert.StartsWith("LEQ0000001", (string?)deleteReport["body"]!["event"]!["payload"]!["endpoints"]![0]!["endpointId"]);
    }

    [Fact]
    public async Task DeletableDevicesAndDoorbellDatapointsOfTheCcu()
    {
        Assert.Contains((await _client.DeletableDevicesAsync(Request()))!, d => (d.ApplianceId, d.Devicenames) == ("LEQ0000001:1_1", "Stehlampe Wohnzimmer"));
        Assert.Equal([("Klingel Haustür", "LEQ0000005:1", "PRESS_SHORT"), ("Klingel Haustür", "LEQ0000005:1", "PRESS_LONG")],
                     (await _client.GetDoorbellEventSourceDatapoints(Request())).Select(d => (d.DeviceName, d.ChannelAddress, d.DatapointType)));
    }

    [Fact]
    public async Task InitializeAndReconnectRegisterTheEventInterfacesOnTheCcuAgain()
    {
        StandInsFixture.ForgetCallbacks(Gateway.RpcPort);

        Assert.Equal(InitializeGatewayStatus.Success, (await _client.InitializeGatewayAsync(Request(), Username)).Status);
        Assert.True(Registered());

        StandInsFixture.ForgetCallbacks(Gateway.RpcPort);
        // Reconnect is addressed only by the gateway URL on the main HTTPS port.
        Assert.True(await _client.ReconnectAsync(GatewayApiRequest.Create().ForGatewayUrl(BaseUrl)));
        Assert.True(Registered());

        // A BidCos-RF callback URL that contains :port/ for the program's RPC port counts as
        // registered.
        bool Registered() => system.StandIns.Ccu.Callbacks["BidCos-RF"].Keys.Any(u => u.Contains($":{Gateway.RpcPort}/"));
    }

    [Fact]
    public async Task XmlApiAuthorizationIsTheGatewayTokenOfTheCcu()
    {
        var ccu = system.StandIns.Ccu;

        var result = await _client.AddXmlApiAuthorizationAsync(Request(), $"http://{system.StandIns.CcuHost}/pages/index.htm?sid={ccu.WebUiSessionId}");

        Assert.Equal(XmlApiResultStatus.Ok, result.Status);
        Assert.Equal("HConnectXmlApi", ccu.Tokens[Encoding.UTF8.GetString(Convert.FromBase64String(result.XmlApiAuthorization))]);

        ccu.XmlApiVersion = "1.20";
        try
        {
            var tooOld = await _client.AddXmlApiAuthorizationAsync(Request(), $"http://{system.StandIns.CcuHost}/pages/index.htm?sid={ccu.WebUiSessionId}");

            Assert.Equal(XmlApiResultStatus.XmlApiVersionTooOld, tooOld.Status);
        }
        finally
        {
            ccu.XmlApiVersion = "2.3";
        }
    }

    /// <summary>
    /// A valid token without GW-USER gives 400, and an unknown user gives 404. A missing or
    /// malformed token gives 401.
    /// </summary>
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
            // The word valid is replaced by the fixture's real token; any other value is sent as
            // given.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token == "valid" ? fixture.Token : token);
        }
        if (user != null)
        {
            request.Headers.Add("GW-USER", user);
        }

        using var response = await Gateway.Main.SendAsync(request);

        Assert.Equal(expected, response.StatusCode);
    }

    /// <summary>
    /// The loopback address with the main port, used where a request is addressed by URL instead of
    /// through the fixture.
    /// </summary>
    private string BaseUrl => $"https://127.0.0.1:{Gateway.MainPort}";

    /// <summary>
    /// Builds a new request for the shared gateway on every call.
    /// </summary>
    private GatewayApiRequest Request() => fixture.Request(Gateway);
}
