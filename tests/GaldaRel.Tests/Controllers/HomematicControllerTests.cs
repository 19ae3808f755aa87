using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using DALDANEX.Amazon.Alexa.Models.Events;
using GaldaRel.Models.Controller;
using GaldaRel.Tests.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GaldaRel.Tests.Controllers;

/// <summary>
/// Alexa discovery through a running program: DiscoverDevices answers the endpoints, and the AddOrUpdateReport follows 60 s later
/// (HomematicController), so this test runs in the collection Discovery beside the collection System.
/// </summary>
[Collection(DiscoveryCollection.Name)]
public class AlexaDiscoveryTests(SystemFixture system, GatewayApiClientFixture api) : IClassFixture<GatewayApiClientFixture>
{
    [Fact]
    public async Task DiscoverDevicesAnswersTheV3EndpointsAndTheAddOrUpdateReportFollows()
    {
        // The AddOrUpdateReport below is looked up by this stored token.
        var token = await api.StoreTokenAsync(system.Gateway);

        // API version 3 with an empty directive header asks for a v3 discovery. The answer must be
        // a Discover.Response whose endpoints are checked in order.
        var discovery = await system.Gateway.PostEncryptedAsync<JObject>("DiscoverDevices", new DeviceDiscoveryRequestModel
        {
            ApiVersion = "3", DirectiveHeader = new AlexaDirectiveHeader(), EventSourceDescription = "ControllerTests"
        });

        Assert.Equal(("Alexa.Discovery", "Discover.Response"), ((string?)discovery["event"]!["header"]!["namespace"], (string?)discovery["event"]!["header"]!["name"]));
        var endpoints = discovery["event"]!["payload"]!["endpoints"]!;
        // The expected list is the three discovered endpoints in exactly this order.
        Assert.Equal(["LEQ0000001:1_1", "LEQ0000002:1_1", "LEQ0000003:4_1"], endpoints.Select(e => (string?)e["endpointId"]));
        Assert.Contains("Alexa.BrightnessController", endpoints[1]!["capabilities"]!.Select(c => (string?)c["interface"]));

        // Exactly one AddOrUpdateReport is expected for this token, listing the same endpoint ids
        // in the same order as the discovery answer.
        var report = Assert.Single(await system.StandIns.EventsAsync(token, "AddOrUpdateReport"));
        Assert.Equal(endpoints.Select(e => (string?)e["endpointId"]), report["body"]!["event"]!["payload"]!["endpoints"]!.AsArray().Select(e => (string?)e!["endpointId"]));
    }
}

/// <summary>
/// The Alexa, speech, catalogue, configuration and client-log actions of HomematicController through the running program
/// (self-hosted user, requests encrypted with the program's EncryptedTransferObject) against the stand-ins.
/// </summary>
[Collection(SystemCollection.Name)]
public class HomematicControllerTests(SystemFixture system, GatewayApiClientFixture api) : IClassFixture<GatewayApiClientFixture>
{
    private GaldaRelHostFixture Gateway => system.Gateway;

    /// <summary>
    /// Without a gateway argument the shared host is used. An account is passed when a separately
    /// started host runs under a different user.
    /// </summary>
    private Task<JObject> PostAsync(string action, object model, GaldaRelHostFixture? gateway = null, string? account = null)
        => (gateway ?? Gateway).PostEncryptedAsync<JObject>(action, model, account);

    /// <summary>
    /// Builds a v3 directive for one endpoint. Its correlation token is derived from the action
    /// name, for example SetPercentageRequest-correlation, so the answers can be matched back to
    /// their request.
    /// </summary>
    private static DeviceActionRequestModel Directive(string applianceId, string action, params object[] parameter) => new()
    {
        ApplianceId = applianceId, Action = action, Parameter = parameter, PayloadVersion = "3",
        DirectiveHeader = new AlexaDirectiveHeader($"{action}-correlation"), Endpoint = new SmartHomeRequestEndpoint { EndpointId = applianceId }
    };

    /// <summary>
    /// The body of the first event with the token that matches (texts as sent).
    /// </summary>
    private async Task<JToken> EventAsync(string token, string name, Func<JsonNode, bool> match)
        => JsonConvert.DeserializeObject<JToken>((await system.StandIns.EventsAsync(token, name, match: match))[0]["body"]!.ToJsonString(),
                                                 new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;

    /// <summary>
    /// Sets a value on the CCU stand-in. The program reports the change with the token: waits for that ChangeReport of the
    /// endpoint with the power state, so that it cannot reach the token of a later test.
    /// </summary>
    private async Task SetCcuValueAsync(string token, int iseId, string value, string endpointId, string powerState)
    {
        // Taken before the change, so only a ChangeReport received afterwards counts, and never an
        // older one with the same power state.
        var since = DateTime.UtcNow;
        await system.StandIns.StateChangeAsync(iseId, value);
        // Matches on endpoint, receipt time and the powerState value; receivedAt is converted to
        // UTC before it is compared with since.
        await EventAsync(token, "ChangeReport", e => (string?)e["endpointId"] == endpointId && ((DateTime)e["receivedAt"]!).ToUniversalTime() > since
                                                     && e["body"]!["event"]!["payload"]!["change"]!["properties"]!.AsArray()
                                                                                                               .Any(p => (string?)p!["name"] == "powerState" && (string?)p["value"] == powerState));
    }

    /// <summary>
    /// Flattens properties into namespace.name=value strings, for example
    /// Alexa.BrightnessController.brightness=50, so whole lists can be compared in order.
    /// </summary>
    private static string[] Properties(JToken properties) => properties.Select(p => $"{p["namespace"]}.{p["name"]}={p["value"]}").ToArray();

    [Fact]
    public async Task DeviceControlSwitchesAndDimsOnTheCcuAndAChangeReportFollows()
    {
        // The token is stored before the directives because the ChangeReport below is found by it.
        var token = await api.StoreTokenAsync(Gateway);
        try
        {
            var turnOn = await PostAsync("DeviceControl", Directive("LEQ0000001:1_1", "TurnOnRequest"));
            // 50 percent on the dimmer is expected to reach the CCU as 0.500000 on 1031, while
            // TurnOn writes true to 1011.
            var dim = await PostAsync("DeviceControl", Directive("LEQ0000002:1_1", "SetPercentageRequest", 50));

            Assert.Equal(("true", "0.500000"), (system.StandIns.Ccu.GetValue(1011), system.StandIns.Ccu.GetValue(1031)));
            Assert.Equal(("Alexa", "Response", "SetPercentageRequest-correlation"),
                         ((string?)dim["event"]!["header"]!["namespace"], (string?)dim["event"]!["header"]!["name"], (string?)dim["event"]!["header"]!["correlationToken"]));
            Assert.Equal(["Alexa.PowerController.powerState=ON"], Properties(turnOn["context"]!["properties"]!));
            Assert.Equal(["Alexa.PowerController.powerState=ON", "Alexa.BrightnessController.brightness=50"], Properties(dim["context"]!["properties"]!));

            // Filtering on cause VOICE_INTERACTION picks the report caused by the directive rather
            // than one caused by a direct CCU change.
            var changeReport = await EventAsync(token, "ChangeReport", e => (string?)e["endpointId"] == "LEQ0000002:1_1"
                                                                            && (string?)e["body"]!["event"]!["payload"]!["change"]!["cause"]!["type"] == "VOICE_INTERACTION");
            // The report must carry the token stored above as its BearerToken scope.
            Assert.Equal(("Alexa", "3", "BearerToken", token), ((string?)changeReport["event"]!["header"]!["namespace"], (string?)changeReport["event"]!["header"]!["payloadVersion"],
                                                               (string?)changeReport["event"]!["endpoint"]!["scope"]!["type"], (string?)changeReport["event"]!["endpoint"]!["scope"]!["token"]));
            Assert.Equal(["Alexa.PowerController.powerState=ON", "Alexa.BrightnessController.brightness=50"],
                         Properties(changeReport["event"]!["payload"]!["change"]!["properties"]!));
        }
        finally
        {
            // Switches both devices off and waits for each ChangeReport with OFF, so later tests
            // start from off and see no leftover report from this one.
            await SetCcuValueAsync(token, 1011, "false", "LEQ0000001:1_1", "OFF");
            await SetCcuValueAsync(token, 1031, "0.000000", "LEQ0000002:1_1", "OFF");
        }
    }

    [Fact]
    public async Task QueryStateRequestLeadsToAStateReportWithTheCorrelationToken()
    {
        var token = await api.StoreTokenAsync(Gateway);
        // This action is posted as plain JSON without encryption. Only its success status is
        // checked; the real result is the StateReport event.
        var model = new { AccountName = GaldaRelHostFixture.Account, ApplianceId = "LEQ0000003:4_1", CorrellationToken = "query-state-correlation" };
        using var response = await Gateway.Main.PostAsync("/Homematic/QueryStateRequest",
                                                          new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();

        var stateReport = await EventAsync(token, "StateReport", e => (string?)e["endpointId"] == "LEQ0000003:4_1");
        Assert.Equal("query-state-correlation", (string?)stateReport["event"]!["header"]!["correlationToken"]);
        Assert.Contains("Alexa.ThermostatController.targetSetpoint", stateReport["context"]!["properties"]!.Select(p => $"{p["namespace"]}.{p["name"]}"));
        // Every timeOfSample must be UTC in whole seconds with a trailing Z and no fractional
        // part.
        Assert.All(stateReport["context"]!["properties"]!, p => Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", (string?)p["timeOfSample"]));
    }

    [Fact]
    public async Task GetSpeechInformationAnswersTheRoomTemperatureAndExecutesAProgram()
    {
        var temperature = await PostAsync("GetSpeechInformation", new GetInformationRequestModeModel { InformationRequest = "RoomTemperature", InformationType = "Temperature", Room = "Bad" });
        var program = await PostAsync("GetSpeechInformation", new GetInformationRequestModeModel { InformationRequest = "ExecuteProgram", Program = "Guten Morgen" });

        Assert.Equal((true, "Die Temperatur Bad beträgt zur Zeit 20,5Grad."), ((bool)temperature["isSsml"]!, (string?)temperature["cardData"]));
        Assert.Equal("Das Programm wurde ausgeführt.", (string?)program["speechOutput"]);
        Assert.Contains(961, system.StandIns.Ccu.ProgramRuns);
    }

    [Fact]
    public async Task GetInformationAnswersTheValidScopesOfTheUsersGatewayAndV2HasNoGateway()
    {
        // A separate host is needed because the shared one runs with an empty MasterUserScope, as
        // the configuration test asserts.
        await using var scoped = new GaldaRelHostFixture(new() { ["Configuration:Username"] = "scoped@galdarel.local", ["Configuration:MasterUserScope"] = "Eltern" });
        await scoped.InitializeAsync();
        await scoped.DiscoveredAsync();

        var scopes = await PostAsync("GetInformation", new GetInformationRequestModeModel { InformationRequest = "ValidScopes" }, scoped, "scoped@galdarel.local");
        // The v2 route is posted unencrypted and must answer an empty identifier list.
        using var v2 = await scoped.Main.PostAsync("/v2/GetInformation", new StringContent("{\"InformationRequest\":\"ValidScopes\"}", Encoding.UTF8, "application/json"));

        Assert.Equal(["Eltern"], scopes["PreferredDeviceIdentifiers"]!.Values<string>());
        Assert.Equal("{\"PreferredDeviceIdentifiers\":[]}", await v2.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("HomematicQueryChannels", "{}", "$.channels[?(@.IseId==1050)].TemperatureInformation", "true")]
    [InlineData("HomematicChannelsNotSupported", "{}", "$.header.name", "\"GetHomematicChannelsIgnoredNotSupportedResponse\"")]
    [InlineData("HomematicChannelsIgnoredByRule", "{}", "$.header.name", "\"GetHomematicChannelsIgnoredByRuleResponse\"")]
    [InlineData("HomematicPrograms", "{}", "$.programs[?(@.Id=='961')].Name", "\"Guten Morgen\"")]
    [InlineData("HomematicRooms", "{}", "$.rooms[?(@.Name=='Scope:Eltern')].IsScope", "true")]
    [InlineData("HomematicVariables", "{\"QuerySpecificIds\":true,\"VariableIds\":[951]}", "$.variables", "[{\"Name\":\"Anwesenheit\",\"IseId\":\"951\",\"Value\":\"true\"}]")]
    [InlineData("EntertainmentChannels", "{}", "$.channels", "[]")]
    [InlineData("HomematicWatchableChannels", "{}", "$.channels[?(@.Address=='LEQ0000004:1')].Scopes", "[\"Eltern\"]")]
    [InlineData("HomematicChannels", "{}", "$.channels[?(@.Address=='LEQ0000002:1')].GeneralDeviceType", "\"Dimmer\"")]
    [InlineData("HomematicGroupChannels", "{}", "$.channels", "[]")]
    [InlineData("AlexaSmarthomeDevices", "{}", "$.devices[?(@.applianceId=='LEQ0000002:1_1')].actions[2]", "\"setPercentage\"")]
    public async Task CatalogueActionsAnswerFromTheDiscoveredDevices(string action, string model, string path, string expected)
    {
        // Each case posts an action with a JSON model and compares one JSONPath selection,
        // serialized compactly, with the expected JSON text. A selection that finds nothing gives
        // null and fails.
        var answer = await PostAsync(action, JObject.Parse(model));

        Assert.Equal(expected, answer.SelectToken(path)?.ToString(Formatting.None));
    }

    [Fact]
    public async Task HomematicAddWatchChannelSendsTheEventsOfTheChannelToTheBackend()
    {
        var token = await api.StoreTokenAsync(Gateway);
        try
        {
            Assert.Equal("{}", (await PostAsync("HomematicAddWatchChannel", new HomematicAddWatchChannelRequestModel { ChannelAddress = "LEQ0000001:1" })).ToString(Formatting.None));
            // SetCcuValueAsync also waits for the ChangeReport, so the change has been processed
            // before the backend record is awaited.
            await SetCcuValueAsync(token, 1011, "true", "LEQ0000001:1_1", "ON");

            await system.StandIns.BackendRecordsAsync("WatchedChannelEvent", b => b.ToJsonString().Contains("LEQ0000001:1"));
        }
        finally
        {
            await SetCcuValueAsync(token, 1011, "false", "LEQ0000001:1_1", "OFF");
        }
    }

    [Fact]
    public async Task ConfigurationControlWritesTheConfigurationAndReturnsTheCurrentOne()
    {
        // The test rewrites appsettings.json in the output directory, so the original text is kept
        // here and written back in finally.
        var file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var settings = await File.ReadAllTextAsync(file);
        try
        {
            var update = JObject.Parse(settings);
            // The placeholders are expected to be expanded when the file is written: {PASSWORD} by
            // the account's password and {HomematicVPNAddress} by the configured host 127.0.0.2.
            update["ConfigurationControlTest"] = "{PASSWORD}@{HomematicVPNAddress}";
            var updated = await PostAsync("ConfigurationControl", new ConfigurationActionRequestModel { ConfigurationAction = "UpdateConfig", Parameter = update.ToString() });
            var current = await PostAsync("ConfigurationControl", new ConfigurationActionRequestModel { ConfigurationAction = "GetCurrentConfiguration" });

            Assert.Equal("OK", (string?)updated["Value"]);
            Assert.Equal("selfhosted-account-secret@127.0.0.2", (string?)JObject.Parse(await File.ReadAllTextAsync(file))["ConfigurationControlTest"]);
            Assert.Equal("127.0.0.2", (string?)current["HomematicHostnameOption"]!["HomematicHostname"]);
            // The shared host runs without a scope restriction: MasterUserScope is empty and
            // IncludeChannelsWithoutScope is true.
            Assert.Equal(("", true), ((string?)current["MasterUserScopeOption"]!["MasterUserScope"], (bool)current["MasterUserScopeOption"]!["IncludeChannelsWithoutScope"]!));
        }
        finally
        {
            await File.WriteAllTextAsync(file, settings);
        }
    }

    [Fact]
    public async Task ConfigurationControlTerminateApplicationStopsTheProgram()
    {
        // A separate host is used because terminating would stop the shared program for every
        // other test.
        await using var program = new GaldaRelHostFixture(new() { ["Configuration:Username"] = "terminated@galdarel.local", ["Configuration:HomematicHostname"] = "127.0.0.3" });
        await program.InitializeAsync();

        var answer = await PostAsync("ConfigurationControl", new ConfigurationActionRequestModel { ConfigurationAction = "TerminateApplication", Parameter = "test" },
                                     program, "terminated@galdarel.local");

        Assert.Equal("OK", (string?)answer["Value"]);
        var stopwatch = Stopwatch.StartNew();
        // Polls every 100 ms until the main port stops accepting connections, and fails once 15 s
        // have passed.
        while (await GaldaRelHostFixture.AcceptsConnections(program.MainPort))
        {
            Assert.True(stopwatch.Elapsed.TotalSeconds < 15, "the program still runs");
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task ClientLogCollectsTheEntriesOfADiscoveryWhileEnabled()
    {
        const string account = GaldaRelHostFixture.Account;

        // The order matters. Logging is enabled first, then a forced real discovery produces
        // entries. A plain request returns the collected entries, and then logging is disabled. A
        // request after disabling must return none.
        var enabled = await PostAsync("ClientLog", new GaldaRelClientLogRequestModel { EnableClient = true, Account = account });
        await PostAsync("DiscoverDevices", new DeviceDiscoveryRequestModel { ApiVersion = "3", DiscoveryMode = "ForceRealDiscovery" });
        var flushed = await PostAsync("ClientLog", new GaldaRelClientLogRequestModel { Account = account });
        var disabled = await PostAsync("ClientLog", new GaldaRelClientLogRequestModel { DisableClient = true, Account = account });
        var afterDisable = await PostAsync("ClientLog", new GaldaRelClientLogRequestModel { Account = account });

        Assert.Equal(("Client log enabled", "Client log disabled"), ((string?)enabled["Message"], (string?)disabled["Message"]));
        Assert.NotEmpty(flushed["LogEntries"]!);
        Assert.Empty(afterDisable["LogEntries"]!);
    }

    [Fact]
    public async Task UnknownConfigurationActionAnswersTheInvalidCommandResult()
    {
        // An unknown action name is answered with a Status text, not an HTTP error.
        var answer = await PostAsync("ConfigurationControl", new ConfigurationActionRequestModel { ConfigurationAction = "Reboot" });

        Assert.Equal("Invalid ConfigurationAction submitted", (string?)answer["Status"]);
    }

    [Fact]
    public async Task UnknownApplianceAnswersNoSuchEndpoint()
    {
        // An endpoint id unknown to the program yields an Alexa ErrorResponse of type
        // NO_SUCH_ENDPOINT.
        var answer = await PostAsync("DeviceControl", Directive("LEQ9999999:1_1", "TurnOnRequest"));

        Assert.Equal(("ErrorResponse", "NO_SUCH_ENDPOINT"), ((string?)answer["event"]!["header"]!["name"], (string?)answer["event"]!["payload"]!["type"]));
    }

    [Fact]
    public async Task BodyThatDoesNotDecryptIsRefused()
    {
        // A body encrypted with a different key cannot be decrypted, and the program answers 400
        // without running the action.
        using var response = await Gateway.SendEncryptedAsync("GetInformation", new GetInformationRequestModeModel { InformationRequest = "ValidScopes" }, key: "another key");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
