/*
 * RpcGatewayFixture starts another self-hosted program whose key LEQ0000005:1 is set up as a
 * doorbell and as the event "Klingel" with Pushover and IFTTT notifications. It waits for that
 * program's discovery. RpcEventTests feeds CCU events in through state changes, key presses,
 * XML-RPC posts and a raw BIN-RPC TCP connection. It reads the results back from the event
 * gateway, Pushover and IFTTT records, filtered by a token each test stores, so tests sharing the
 * program see only their own events. One test starts a further program to check that bad events
 * are dropped, using the handler stats in its output.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GaldaRel.Tests.Support;
using GaldaRel.XmlRpc;
using HostStandIns.Ccu;
using Xunit;

namespace GaldaRel.Tests.Rpc;

/// <summary>
/// A self-hosted program with the key LEQ0000005:1 configured as doorbell and as Homematic event "Klingel" that notifies
/// Pushover and IFTTT, and the portal's GatewayApiClient that stores event gateway tokens in it.
/// </summary>
public sealed class RpcGatewayFixture : IAsyncLifetime
{
    /// <summary>
    /// Each prefix names entry 0 of an options list in ':'-separated configuration key form;
    /// property names are appended below.
    /// </summary>
    private const string Doorbell = "Configuration:ConfigurationDoorbellEventsOptions:0:";
    private const string HomematicEvent = "Configuration:ConfigurationHomematicEventsOptions:0:";
    private const string PushoverKeys = "Configuration:ConfigurationPushoverApiKeysOptions:0:";
    private const string Pushover = "Configuration:ConfigurationPushoverEventsOptions:0:";
    private const string IftttKeys = "Configuration:ConfigurationIftttApiKeysOptions:0:";
    private const string Ifttt = "Configuration:ConfigurationIftttEventsOptions:0:";

    /// <summary>
    /// The Pushover and IFTTT entries refer to the event by its Eventname "Klingel" and to their
    /// key entries by Description ("Familie", "Maker").
    /// </summary>
    public GaldaRelHostFixture Gateway { get; } = new(new()
    {
        [Doorbell + "DoorbellId"] = "1", [Doorbell + "DoorbellName"] = "Haustür",
        [Doorbell + "DatapointAddress"] = "LEQ0000005:1", [Doorbell + "DatapointType"] = "PRESS_SHORT",
        [HomematicEvent + "Eventname"] = "Klingel", [HomematicEvent + "Address"] = "LEQ0000005:1", [HomematicEvent + "Datapoint"] = "PRESS_SHORT",
        [HomematicEvent + "ParameterType"] = "boolean", [HomematicEvent + "ParameterValue"] = "#",
        [PushoverKeys + "Description"] = "Familie", [PushoverKeys + "ApplicationApiToken"] = "rpc-app-token", [PushoverKeys + "UserKey"] = "rpc-user-key",
        [Pushover + "HomematicEventname"] = "Klingel", [Pushover + "PushoverApiKey"] = "Familie", [Pushover + "Title"] = "Haustür",
        [Pushover + "Message"] = "Es klingelt",
        [IftttKeys + "Description"] = "Maker", [IftttKeys + "ApiKey"] = "rpc-ifttt-key",
        [Ifttt + "HomematicEventname"] = "Klingel", [Ifttt + "IftttApiKey"] = "Maker", [Ifttt + "IftttEventname"] = "doorbell",
        [Ifttt + "EventParameter1"] = "Haustür",
    });

    public GatewayApiClientFixture Api { get; } = new();

    /// <summary>
    /// Waiting for discovery makes the tests start with the devices known.
    /// </summary>
    public async Task InitializeAsync()
    {
        await Gateway.InitializeAsync();
        await Gateway.DiscoveredAsync();
    }

    public async Task DisposeAsync()
    {
        await Gateway.DisposeAsync();
        Api.Dispose();
    }
}

/// <summary>
/// CCU events (XML-RPC and BIN-RPC) through queue, handler and RpcHandler to the Alexa Event Gateway stand-in. Each
/// test stores its own event gateway token in the program through the GatewayApiClient (AccessToken/Alexa/Eventgateway)
/// and looks only at events with it.
/// </summary>
[Collection(SystemCollection.Name)]
public class RpcEventTests(SystemFixture system, RpcGatewayFixture fixture) : IClassFixture<RpcGatewayFixture>
{
    /// <summary>
    /// A CCU event must carry this interface id to be taken for the account's RF interface; the
    /// dropped-event test shows that an unknown id is refused.
    /// </summary>
    private const string RfInterfaceId = $"HConnect-BidCos-RF-{GaldaRelHostFixture.Account}@127.0.0.2";
    /// <summary>
    /// ProcessedAsync looks for this prefix in output lines that carry a JSON stats object.
    /// </summary>
    private const string StatsLine = "XmlRpc message handler stats: ";
    /// <summary>
    /// Upper bound for ProcessedAsync's polling.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private readonly GaldaRelHostFixture gateway = fixture.Gateway;

    private CcuStandIn Ccu => system.StandIns.Ccu;

    /// <summary>
    /// For example, ise id 1031 set to 0.5 must be reported as brightness 50, and 1052 set to 22.5
    /// as targetSetpoint 22.5.
    /// </summary>
    [Theory]
    [InlineData(1011, "true", "powerState", "ON")]
    [InlineData(1031, "0.5", "brightness", "50")]
    [InlineData(1052, "22.5", "targetSetpoint", "22.5")]
    public async Task InitRegistersCallbackAndSwitchOnCcuGivesChangeReport(int iseId, string value, string property, string reported)
    {
        // The CCU maps the program's callback URL on its RPC port to this interface id, which
        // shows that init registered it.
        Assert.Equal(RfInterfaceId, Ccu.Callbacks["BidCos-RF"][$"http://127.0.0.1:{gateway.RpcPort}/Homematic/XmlRpc/BidCosRf"]);
        var token = await fixture.Api.StoreTokenAsync(gateway);

        await system.StandIns.StateChangeAsync(iseId, value);

        // Exactly one ChangeReport is expected for the token.
        Assert.Contains($"{property}={reported}", Assert.Single(await ReportedAsync(token, 1)));
    }

    [Fact]
    public async Task KeyPressGivesDoorbellPressAndConfiguredPushoverAndIftttNotifications()
    {
        var token = await fixture.Api.StoreTokenAsync(gateway);
        // PressAsync must return a positive count.
        Assert.True(await Ccu.PressAsync("LEQ0000005:1", "PRESS_SHORT") > 0);

        // The doorbell with DoorbellId 1 is reported under the endpoint HCDESD_1 with a
        // PHYSICAL_INTERACTION cause.
        var doorbell = Assert.Single(await system.StandIns.EventsAsync(token, "DoorbellPress"));
        Assert.Equal(("HCDESD_1", "PHYSICAL_INTERACTION"), ((string?)doorbell["endpointId"], (string?)doorbell["body"]!["event"]!["payload"]!["cause"]!["type"]));

        // The Pushover record is found by the configured application token; its user, message and
        // title come from the configuration.
        var message = (await system.StandIns.RecordsAsync("Pushover", "/standin/messages", m => (string?)m["fields"]!["token"] == "rpc-app-token"))[0];
        Assert.Equal((200, "rpc-user-key", "Es klingelt", "Haustür"),
                     ((int)message["status"]!, (string?)message["fields"]!["user"], (string?)message["fields"]!["message"], (string?)message["fields"]!["title"]));
        // The IFTTT trigger is found by its key; value1 comes from EventParameter1.
        var trigger = (await system.StandIns.RecordsAsync("Ifttt", "/standin/triggers", t => (string?)t["key"] == "rpc-ifttt-key"))[0];
        Assert.Equal(("doorbell", "Haustür"), ((string?)trigger["eventName"], (string?)trigger["value1"]));
    }

    [Fact]
    public async Task MulticallGivesOneReportPerReportableChangedValue()
    {
        var token = await fixture.Api.StoreTokenAsync(gateway);
        // Of these five events, only the first two LEVEL values and the setpoint should be
        // reported.
        var calls = EventStruct(RfInterfaceId, "LEQ0000002:1", "LEVEL", "<double>0.15</double>")
                    + EventStruct(RfInterfaceId, "LEQ0000002:1", "LEVEL", "<double>0.35</double>")
                    + EventStruct(RfInterfaceId, "LEQ0000002:1", "LEVEL", "<double>0.35</double>") // same value again: skipped
                    + EventStruct(RfInterfaceId, "LEQ0000002:1", "WORKING", "<boolean>1</boolean>") // no reported key
                    + EventStruct(RfInterfaceId, "LEQ0000003:4", "SET_TEMPERATURE", "<double>18.5</double>");

        using var response = await PostXmlRpcAsync(gateway, "BidCosRf",
            $"<methodCall><methodName>system.multicall</methodName><params><param><value><array><data>{calls}</data></array></value></param></params></methodCall>");

        Assert.Contains("<methodResponse>", await response.Content.ReadAsStringAsync());
        // Assert.Collection checks the reports in the order the events were sent.
        Assert.Collection(await ReportedAsync(token, 3), r => Assert.Contains("brightness=15", r), r => Assert.Contains("brightness=35", r),
                          r => Assert.Contains("targetSetpoint=18.5", r));
    }

    [Fact]
    public async Task BinRpcMulticallRoundTripsThroughReaderAndWriterAndGivesChangeReports()
    {
        var token = await fixture.Api.StoreTokenAsync(gateway);
        // The multicall holds two event calls; the values are CLR doubles for the BIN-RPC
        // encoding.
        var request = new BinRpcRequest(string.Empty)
        {
            Method = "system.multicall",
            Parameters = [new List<object> { BinRpcEvent("LEQ0000002:1", "LEVEL", 0.75), BinRpcEvent("LEQ0000003:4", "SET_TEMPERATURE", 20.5) }]
        };

        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, gateway.BinRpcPort);
        var stream = client.GetStream();
        var converter = new BinRpcMessageConverter();
        // The request object is converted into binary on the socket stream, and the writer's scope
        // closes before the response is read from the same stream.
        using (var writer = new BinRpcMessageWriter(stream, true))
        {
            converter.Convert(new BinRpcMessageReader(request), writer);
        }

        var builder = new BinRpcMessageBuilder(string.Empty);
        // The binary response is read back into a message object, which must be a non-fault
        // response.
        converter.Convert(new BinRpcBinaryMessageReader(stream), builder);

        var response = Assert.IsType<BinRpcResponse>(builder.Result);
        Assert.False(response.IsFault);
        // The result holds one entry for each of the two calls.
        Assert.Equal(2, Assert.IsAssignableFrom<IEnumerable<object>>(response.Result).Count());
        Assert.Collection(await ReportedAsync(token, 2), r => Assert.Contains("brightness=75", r), r => Assert.Contains("targetSetpoint=20.5", r));
    }

    [Fact]
    public async Task EventOfUnknownInterfaceOrUninitialisedClientIsDropped()
    {
        const string hvlInterfaceId = "HConnect-HVL-selfhosted@galdarel.local@127.0.0.2";
        // This program logs stats, which ProcessedAsync reads. The debug address LEQ0000004
        // matches the events sent below, whose log lines the final asserts expect.
        await using var other = new GaldaRelHostFixture(new() { ["XmlRpcMessageHandler:EnableStats"] = "true" })
        {
            EnvironmentVariables = { ["DebugSettings__Addresses__0"] = "LEQ0000004" }
        };

        // The CCU requires authentication on HVL: the program's init is refused and that client stays uninitialised.
        Ccu.RpcCredentials["HVL"] = "Admin:ccu-secret";
        // The credentials apply only while this program initializes; removing them in finally
        // keeps the shared CCU open for later tests.
        try
        {
            await other.InitializeAsync();
            await other.WaitForOutputAsync("Interface: Hvl ==> Initialized: False/Unauthorized: True");
        }
        finally
        {
            Ccu.RpcCredentials.TryRemove("HVL", out _);
        }

        var token = await fixture.Api.StoreTokenAsync(other);
        // Only output written after this mark is examined.
        var mark = other.Output.Length;
        (await PostXmlRpcAsync(other, "Foo", EventCall(RfInterfaceId))).Dispose();
        (await PostXmlRpcAsync(other, "BidCosRf", EventCall("HConnect-Unknown"))).Dispose();
        (await PostXmlRpcAsync(other, "Hvl", EventCall(hvlInterfaceId))).Dispose();

        // The "Foo" path is refused as an unknown interface type, so only two documents are
        // queued, and neither is handled: one has an unknown id and the other targets the
        // uninitialised HVL client.
        Assert.Equal((2, 0), await ProcessedAsync(other, mark, 2));
        var output = other.Output[mark..];
        Assert.Contains("Received invalid rpc event for interface of type 'Unknown'", output);
        Assert.Contains("there is no initialized xmlrpc client available", output);
        Assert.Contains("HConnect-Unknown ==> [LEQ0000004:1] LEVEL", output);
        Assert.Contains($"{hvlInterfaceId} ==> [LEQ0000004:1] LEVEL", output);
        // No event at all may reach the event gateway with this token.
        Assert.Empty(await system.StandIns.EventsAsync(token, count: 0));

        // A single XML-RPC event call for LEQ0000004:1 LEVEL 0.2 with the given interface id.
        static string EventCall(string interfaceId)
            => "<methodCall><methodName>event</methodName><params>"
               + $"<param><value>{interfaceId}</value></param><param><value>LEQ0000004:1</value></param>"
               + "<param><value>LEVEL</value></param><param><value><double>0.2</double></value></param></params></methodCall>";
    }

    /// <summary>
    /// Sums the queued documents and the handled events of the XML-RPC handler stats written after the output position,
    /// once at least the given number of documents was processed.
    /// </summary>
    private static async Task<(int Documents, int Handled)> ProcessedAsync(GaldaRelHostFixture host, int mark, int documents)
    {
        // Each pass parses every stats line since the mark, taking the JSON between the first '{'
        // and the last '}'. It adds up TotalNumberOfEvents as documents and HandledDocuments over
        // all parallel stats. For example, two lines with 1 event each give 2 documents.
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var stats = host.Output[mark..].Split('\n')
                            .Where(line => line.Contains(StatsLine, StringComparison.Ordinal))
                            .Select(line => JsonNode.Parse(line[line.IndexOf('{')..(line.LastIndexOf('}') + 1)])!)
                            .ToList();
            var processed = (Documents: stats.Sum(s => (int)s["TotalNumberOfEvents"]!),
                             Handled: stats.Sum(s => s["ParallelProcessStats"]!.AsArray().Sum(p => (int)p!["HandledDocuments"]!)));
            if (processed.Documents >= documents)
            {
                return processed;
            }

            // After the timeout the test fails and shows the whole output.
            Assert.True(stopwatch.Elapsed < Timeout, $"{documents} documents not processed:\n{host.Output}");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// The changed properties (name=value) of each ChangeReport the Event Gateway stand-in accepted with the token, once
    /// there are <paramref name="count"/>.
    /// </summary>
    private async Task<List<string[]>> ReportedAsync(string token, int count)
    {
        // Each ChangeReport becomes its changed properties as name=value. Text unwraps an object
        // to its "value", so a setpoint becomes 22.5. It writes numbers in invariant culture, so
        // brightness 50 gives "50", and strings such as "ON" stay as they are.
        return (await system.StandIns.EventsAsync(token, "ChangeReport", count)).Select(r => r["body"]!["event"]!["payload"]!["change"]!["properties"]!.AsArray().Select(p => $"{p!["name"]}={Text(p["value"]!)}").ToArray())
                      .ToList();

        static string Text(JsonNode value) => value is JsonObject o ? Text(o["value"]!)
            : value.GetValueKind() == JsonValueKind.Number ? ((double)value).ToString(CultureInfo.InvariantCulture) : (string)value!;
    }

    /// <summary>
    /// The XML declaration is prepended, and the body is sent as UTF-8 text/xml to the path of the
    /// interface type.
    /// </summary>
    private static Task<HttpResponseMessage> PostXmlRpcAsync(GaldaRelHostFixture host, string interfaceType, string methodCall)
        => host.Rpc.PostAsync($"/Homematic/XmlRpc/{interfaceType}", new StringContent($"<?xml version=\"1.0\"?>{methodCall}", Encoding.UTF8, "text/xml"));

    /// <summary>
    /// One system.multicall entry: a struct with methodName "event" and params of interface id,
    /// address, key and value. The value is already wrapped in its XML-RPC type tag, while the
    /// untagged values are sent as plain strings.
    /// </summary>
    private static string EventStruct(string interfaceId, string address, string key, string typedValue)
        => "<value><struct><member><name>methodName</name><value>event</value></member><member><name>params</name><value><array><data>"
           + $"<value>{interfaceId}</value><value>{address}</value><value>{key}</value><value>{typedValue}</value>"
           + "</data></array></value></member></struct></value>";

    /// <summary>
    /// The BIN-RPC form of one multicall entry for the RF interface; the value keeps its CLR type.
    /// </summary>
    private static Dictionary<string, object> BinRpcEvent(string address, string key, object value)
        => new() { ["methodName"] = "event", ["params"] = new List<object> { RfInterfaceId, address, key, value } };
}
