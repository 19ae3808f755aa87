using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Enumerations;
using GaldaRel.BackgroundQueueHandler;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Controller;
using GaldaRel.Tests.Support;
using DALDANEX.Amazon.Alexa.Models.Events;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.AlexaEventGateway;

/// <summary>
/// The events the gateway's callers send, through the program's services (002's client, tokens stored with UpdateToken),
/// as the Alexa Event Gateway stand-in receives them. Each test stores its own token and looks only at events carrying it.
/// </summary>
[Collection(SystemCollection.Name)]
public class AlexaEventGatewayTests : IClassFixture<GatewayServicesFixture>
{
    private const string User = GatewayServicesFixture.Username;
    private static readonly HttpClient StandIn = new() { BaseAddress = new Uri(GatewayServicesFixture.Configuration()["ApiClients:AlexaEventGatewayApiClient:BaseUrl"]!) };

    private readonly GatewayServicesFixture _services;
    private readonly string _token = $"token-{Guid.NewGuid():N}";

    public AlexaEventGatewayTests(GatewayServicesFixture services)
    {
        _services = services;
        UpdateToken(User, _token, DateTime.UtcNow.AddHours(1));
    }

    private void UpdateToken(string user, string token, DateTime expires)
        => _services.Services.GetRequiredService<IAlexaEventgatewayAccessTokenManager>().UpdateToken(new HConnectAlexaEventgatewayAccessToken
        {
            Username = user, ConnectedAccountId = 0, AccessToken = token, AccessTokenExpires = expires
        });

    /// <summary>
    /// The body of the one event with this test's token, waiting up to <paramref name="seconds"/>; checks the 202, the v3 header and the token in the scope.
    /// </summary>
    private async Task<JsonNode> ReceivedAsync(string @namespace, string name, int seconds = 0)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var events = (await StandIn.GetFromJsonAsync<JsonArray>("/standin/events"))!.Where(e => (string?)e!["token"] == _token).ToList();
            if (events.Count > 0 || stopwatch.Elapsed.TotalSeconds > seconds)
            {
                var received = Assert.Single(events)!;
                Assert.Equal((202, @namespace, name), ((int)received["status"]!, (string?)received["namespace"], (string?)received["name"]));
                var body = received["body"]!;
                Assert.Equal("3", (string?)body["event"]!["header"]!["payloadVersion"]);
                var scope = (body["event"]!["endpoint"] ?? body["event"]!["payload"])!["scope"]!;
                Assert.Equal(("BearerToken", _token), ((string?)scope["type"], (string?)scope["token"]));
                return body;
            }

            await Task.Delay(200);
        }
    }

    private static string[] Properties(JsonNode? properties)
        => properties!.AsArray().Select(p => $"{p!["namespace"]}.{p["name"]}={p["value"]!.ToJsonString()}").ToArray();

    [Fact]
    public async Task ChangeReportFollowsADeviceControl()
    {
        var gateway = _services.Gateway;
        var device = gateway.DiscoveredDevices.Single(d => d.ApplianceId == "LEQ0000002:1_1");
        var request = AlexaRequestValues.V3(new AlexaDirectiveHeader("correlation"), new SmartHomeRequestEndpoint { EndpointId = device.ApplianceId });
        var provider = _services.Services;

        await device.OperateSingle(provider.GetRequiredService<IGaldaRelClientLog>(), provider.GetRequiredService<IHttpClientFactory>(), gateway,
                                   HomematicDeviceActionRequestEnum.TurnOffRequest, "", false, "", false, new(), request, new object[1]);

        var body = await ReceivedAsync("Alexa", "ChangeReport", 10);
        Assert.Equal(device.ApplianceId, (string?)body["event"]!["endpoint"]!["endpointId"]);
        Assert.Equal("VOICE_INTERACTION", (string?)body["event"]!["payload"]!["change"]!["cause"]!["type"]);
        Assert.Equal(["Alexa.PowerController.powerState=\"OFF\"", "Alexa.BrightnessController.brightness=0"],
                     Properties(body["event"]!["payload"]!["change"]!["properties"]));
    }

    [Fact]
    public async Task AddOrUpdateReportExposesTheEndpointsOfTheMainUser()
    {
        var result = await _services.Gateway.ExposeDevicesAsync("test", null, null);

        Assert.Equal((ExposeDevicesStatus.Success, 3), (result.Status, result.NumberOfExposedDevices));
        Assert.Equal(AlexaEventGatewayStatus.Accepted, Assert.Single(result.Eventlogs).SendEventResult);
        var body = await ReceivedAsync("Alexa.Discovery", "AddOrUpdateReport");
        Assert.Null(body["event"]!["endpoint"]);
        Assert.Equal(["LEQ0000001:1_1", "LEQ0000002:1_1", "LEQ0000003:4_1"],
                     body["event"]!["payload"]!["endpoints"]!.AsArray().Select(e => (string?)e!["endpointId"]));
    }

    [Fact]
    public async Task DeleteReportDeletesTheAppliancesOfADevice()
    {
        var result = await _services.Gateway.DeleteDevicesAsync(null, false, "LEQ0000003");

        Assert.Equal((DeleteDeviceRequestStatus.AllDeleted, 1), (result.Status, result.NumberOfDeletedDevices));
        var body = await ReceivedAsync("Alexa.Discovery", "DeleteReport");
        Assert.Equal("LEQ0000003:4_1", (string?)Assert.Single(body["event"]!["payload"]!["endpoints"]!.AsArray())!["endpointId"]);
    }

    [Fact]
    public async Task DoorbellPressIsAPhysicalInteraction()
    {
        var result = await _services.Gateway.SendDoorbellEventAsync(User, 0, "HCDESD_1091");

        Assert.Equal(AlexaEventGatewayStatus.Accepted, result.Status);
        var body = await ReceivedAsync("Alexa.DoorbellEventSource", "DoorbellPress");
        Assert.Equal("HCDESD_1091", (string?)body["event"]!["endpoint"]!["endpointId"]);
        Assert.Equal("PHYSICAL_INTERACTION", (string?)body["event"]!["payload"]!["cause"]!["type"]);
    }

    [Fact]
    public async Task StateReportAnswersADeferredReportStateWithTheCorrelationToken()
    {
        var gateway = _services.Gateway;
        var model = new QueryStateRequestModel
        {
            AccountName = User, ConnectedAccountId = 0, ApplianceId = "LEQ0000001:1_1", CorrellationToken = "deferred-correlation", Gateway = gateway,
            SmartHomeDevice = gateway.DiscoveredDevices.Single(d => d.ApplianceId == "LEQ0000001:1_1")
        };

        await new HomematicQueryStateHandler(_services.Services).Prepare(model).HandleQueryStateRequestAsync();

        var body = await ReceivedAsync("Alexa", "StateReport");
        Assert.Equal("deferred-correlation", (string?)body["event"]!["header"]!["correlationToken"]);
        var property = Assert.Single(body["context"]!["properties"]!.AsArray())!;
        Assert.Equal("Alexa.PowerController.powerState", $"{property["namespace"]}.{property["name"]}");
        Assert.True(DateTime.TryParseExact((string?)property["timeOfSample"], "yyyy-MM-ddTHH:mm:ssZ", null, System.Globalization.DateTimeStyles.None, out _));
    }

    [Theory]
    [InlineData(null, AlexaEventGatewayStatus.ReceiverMissingToken)]
    [InlineData(-1, AlexaEventGatewayStatus.ReceiverTokenExpired)]
    public async Task AReceiverWithoutValidTokenGetsNothing(int? expiresInHours, AlexaEventGatewayStatus status)
    {
        var receiver = $"{Guid.NewGuid():N}@galdarel.local";
        if (expiresInHours.HasValue)
        {
            UpdateToken(receiver, _token, DateTime.UtcNow.AddHours(expiresInHours.Value));
        }

        var result = await _services.Gateway.SendDoorbellEventAsync(receiver, 0, "HCDESD_1091");

        Assert.Equal(status, result.Status);
        Assert.DoesNotContain((await StandIn.GetFromJsonAsync<JsonArray>("/standin/events"))!, e => (string?)e!["token"] == _token);
    }
}
