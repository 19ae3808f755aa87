// Stands in for the Homematic CCU (a device), on the loopback address of the setting StandIns:Ccu:Address, with
// - the XML-API add-on (version 2.3) on XmlApiPort (80): /addons/xmlapi/*.cgi, incl. the XML-API 2.x token CGIs and
//   HConnect's hconnectEntertain.cgi / kodidiscovery.cgi; devices from Ccu/ccu-devices.json;
// - Rega on RegaPort (8181): POST /tclrega.exe. The script texts are written in the gateway (GaldaRel.Homematic.Rega);
//   the stand-in recognises them by a plain marker anywhere in the script:
//     "!HConnect:Test"       -> {"Result":"OK"}
//     "!HConnect:GetDevices" -> the same XML as devicelist.cgi
//   any other script gives no output. Like Rega, every answer ends with the <xml><exec>…</exec>…</xml> trailer;
// - the XML-RPC interfaces on RpcPorts (BidCos-RF 2001, BidCos-Wired 2000, HmIP-RF 2010, VirtualDevices 9292, HVL 8301):
//   init (records callback URL and interface id; an empty id removes the URL), listDevices, ping (answers, then posts
//   the PONG event), system.listMethods; an interface named in RpcCredentials answers 401 to requests without its
//   basic credentials, as a CCU with authentication enabled.
// Every value stored through statechange.cgi, and every press (PressAsync), is posted as XML-RPC event(interfaceId, address, key,
// value) to each callback registered by init on the interface of the device.

using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HostStandIns.Ccu;

/// <summary>
/// The CCU stand-in: its settings, its state and its routes.
/// </summary>
public sealed class CcuStandIn : IStandIn
{
    /// <summary>
    /// The marker of the Rega connection test script.
    /// </summary>
    public const string RegaTestMarker = "!HConnect:Test";

    /// <summary>
    /// The marker of the Rega device list script.
    /// </summary>
    public const string RegaDeviceListMarker = "!HConnect:GetDevices";

    private const string RegaTrailer = "<xml><exec>/tclrega.exe</exec><sessionId></sessionId><httpUserAgent></httpUserAgent></xml>";

    private static readonly Encoding Latin1 = Encoding.Latin1;

    private readonly object _lock = new();

    private readonly ConcurrentDictionary<string, string> _tokens = new();

    public CcuStandIn(IConfiguration settings)
    {
        Address = IPAddress.Parse(settings["Address"]!);
        XmlApiPort = settings.GetValue<int>("XmlApiPort");
        RegaPort = settings.GetValue<int>("RegaPort");
        RpcPorts = settings.GetSection("RpcPorts").GetChildren().ToDictionary(s => s.Key, s => int.Parse(s.Value!, CultureInfo.InvariantCulture));
        Data = CcuData.Load(Path.Combine(AppContext.BaseDirectory, "Ccu/ccu-devices.json"));
    }

    public IPAddress Address { get; }

    public int XmlApiPort { get; }

    public int RegaPort { get; }

    /// <summary>
    /// The XML-RPC port of each interface (interface name as in the device data, e.g. BidCos-RF).
    /// </summary>
    public IReadOnlyDictionary<string, int> RpcPorts { get; }

    /// <summary>
    /// The session id of the CCU web interface that the token CGIs accept as sid.
    /// </summary>
    public string WebUiSessionId => "@StandInWebUiSession@";

    public CcuData Data { get; }

    /// <summary>
    /// The installed XML-API add-on version that version.cgi answers.
    /// </summary>
    public string XmlApiVersion { get; set; } = "2.3";

    /// <summary>
    /// The callbacks registered by init: interface name -> (callback URL -> interface id).
    /// </summary>
    public ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Callbacks { get; } = new();

    /// <summary>
    /// The XML-RPC interfaces that require authentication: interface name -> basic credentials ("user:password").
    /// </summary>
    public ConcurrentDictionary<string, string> RpcCredentials { get; } = new();

    /// <summary>
    /// The registered XML-API tokens: token -> description.
    /// </summary>
    public IReadOnlyDictionary<string, string> Tokens => _tokens;

    /// <summary>
    /// The ids of the programs started through runprogram.cgi.
    /// </summary>
    public ConcurrentQueue<int> ProgramRuns { get; } = new();

    public IEnumerable<IPEndPoint> Endpoints
        => new[] { XmlApiPort, RegaPort }.Concat(RpcPorts.Values).Select(port => new IPEndPoint(Address, port));

    private ILogger Logger { get; set; } = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

    private IHttpClientFactory HttpClientFactory { get; set; } = null!;

    /// <summary>
    /// The stored value of a datapoint or system variable, null if there is none with this ise id.
    /// </summary>
    public string? GetValue(int iseId)
    {
        lock (_lock)
        {
            return Data.Datapoints.FirstOrDefault(d => d.IseId == iseId)?.Value
                   ?? Data.SystemVariables.FirstOrDefault(s => s.IseId == iseId)?.Value;
        }
    }

    /// <summary>
    /// Simulates a press of a key channel: stores the value and posts the event to the callbacks.
    /// </summary>
    /// <returns>The number of callbacks that accepted the event, or -1 if the datapoint does not exist.</returns>
    public async Task<int> PressAsync(string address, string key)
    {
        CcuDatapoint? datapoint;
        lock (_lock)
        {
            datapoint = Data.Datapoints.FirstOrDefault(d => d.Channel.Address.Equals(address, StringComparison.OrdinalIgnoreCase)
                                                            && d.Type.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (datapoint == null)
            {
                return -1;
            }

            datapoint.Value = "true";
            datapoint.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        return await PostEventAsync(datapoint.Channel.Device.Interface, datapoint.Channel.Address, datapoint.Type, "true", datapoint.ValueType);
    }

    public void Map(WebApplication app)
    {
        Logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("CCU stand-in");
        HttpClientFactory = app.Services.GetRequiredService<IHttpClientFactory>();

        var xmlApi = app.MapGroup("/addons/xmlapi").RequireLocalEndpoint(new IPEndPoint(Address, XmlApiPort));
        xmlApi.MapGet("/version.cgi", () => Xml(new XElement("version", XmlApiVersion)));
        xmlApi.MapPost("/standin/press", async (string address, string key) => await PressAsync(address, key) < 0 ? Results.NotFound() : Results.Ok());
        xmlApi.MapGet("/devicelist.cgi", () => Xml(DeviceList()));
        xmlApi.MapGet("/statelist.cgi", () => Xml(StateList()));
        xmlApi.MapGet("/functionlist.cgi", () => Xml(GroupList("functionList", "function", Data.Functions, withAddress: true)));
        xmlApi.MapGet("/roomlist.cgi", () => Xml(GroupList("roomList", "room", Data.Rooms, withAddress: false)));
        xmlApi.MapGet("/programlist.cgi", () => Xml(ProgramList()));
        xmlApi.MapGet("/sysvarlist.cgi", () => Xml(SystemVariables(_ => true)));
        xmlApi.MapGet("/sysvar.cgi", (string? ise_id) => Xml(SystemVariables(s => s.IseId.ToString(CultureInfo.InvariantCulture) == ise_id)));
        xmlApi.MapGet("/state.cgi", (string? datapoint_id) => Xml(State(Ids(datapoint_id))));
        xmlApi.MapGet("/statechange.cgi", (HttpContext context, string? ise_id, string? new_value) => Xml(StateChange(context, Ids(ise_id), new_value ?? "")));
        xmlApi.MapGet("/runprogram.cgi", (string? program_id) => Xml(RunProgram(Ids(program_id))));
        xmlApi.MapGet("/mastervalue.cgi", (string? device_id, string? requested_names) => Xml(MasterValues(Ids(device_id), requested_names ?? "")));
        xmlApi.MapGet("/systemNotification.cgi", () => Xml(SystemNotifications()));
        xmlApi.MapGet("/tokenlist.cgi", (string? sid) => TokenCgi(sid, () => new XElement("tokenList",
            _tokens.Select(t => new XElement("token", new XAttribute("desc", t.Value), t.Key)))));
        xmlApi.MapGet("/tokenregister.cgi", (string? sid, string? desc) => TokenCgi(sid, () => RegisterToken(desc ?? "")));
        xmlApi.MapGet("/hconnectEntertain.cgi", (string? e_command) => Xml(new XElement("result", new XElement("executed", new XAttribute("e_command", e_command ?? "")))));
        xmlApi.MapGet("/kodidiscovery.cgi", () => Results.Text(KodiDiscovery(), "application/json"));

        app.MapPost("/tclrega.exe", async (HttpRequest request) =>
            {
                var script = await new StreamReader(request.Body, Latin1).ReadToEndAsync();
                // Only the two markers are recognised, and any other script gives empty output
                // ahead of the trailer; a real CCU's Rega interpreter executes the posted
                // HomeMatic script and returns what it writes.
                var output = script.Contains(RegaTestMarker, StringComparison.Ordinal) ? "{\"Result\":\"OK\"}"
                    : script.Contains(RegaDeviceListMarker, StringComparison.Ordinal) ? DeviceList().ToString(SaveOptions.DisableFormatting)
                    : "";
                return Results.Bytes(Latin1.GetBytes(output + RegaTrailer), "text/xml; charset=ISO-8859-1");
            })
           .RequireLocalEndpoint(new IPEndPoint(Address, RegaPort));

        foreach (var (interfaceName, port) in RpcPorts)
        {
            app.MapPost("/{**path}", (Func<HttpContext, Task<IResult>>)(context => XmlRpc(context, interfaceName)))
               .RequireLocalEndpoint(new IPEndPoint(Address, port));
        }
    }

    #region XML-API

    private XElement DeviceList()
    {
        lock (_lock)
        {
            return new XElement("deviceList", Data.Devices.Select(d => new XElement("device",
                new XAttribute("name", d.Name), new XAttribute("address", d.Address), new XAttribute("ise_id", d.IseId),
                new XAttribute("interface", d.Interface), new XAttribute("device_type", d.Type), new XAttribute("ready_config", "true"),
                d.Channels.Where(c => c.Index > 0).Select(c => new XElement("channel",
                    new XAttribute("name", c.Name), new XAttribute("type", c.Type), new XAttribute("address", c.Address),
                    new XAttribute("ise_id", c.IseId), new XAttribute("direction", c.DirectionName), new XAttribute("parent_device", d.IseId),
                    new XAttribute("index", c.Index), new XAttribute("group_partner", ""), new XAttribute("aes_available", "false"),
                    new XAttribute("transmission_mode", "DEFAULT"), new XAttribute("visible", Bool(c.Visible)),
                    new XAttribute("ready_config", "true"), new XAttribute("operate", Bool(c.Operate)))))));
        }
    }

    private XElement StateList()
    {
        lock (_lock)
        {
            return new XElement("stateList", Data.Devices.Select(d => new XElement("device",
                new XAttribute("name", d.Name), new XAttribute("ise_id", d.IseId),
                new XAttribute("unreach", DeviceFlag(d, "UNREACH")), new XAttribute("sticky_unreach", DeviceFlag(d, "STICKY_UNREACH")),
                new XAttribute("config_pending", DeviceFlag(d, "CONFIG_PENDING")),
                d.Channels.Select(c => new XElement("channel",
                    new XAttribute("name", c.Name), new XAttribute("ise_id", c.IseId), new XAttribute("index", c.Index),
                    new XAttribute("visible", Bool(c.Visible)), new XAttribute("operate", Bool(c.Operate)),
                    c.Datapoints.Select(p => new XElement("datapoint",
                        new XAttribute("name", p.Name), new XAttribute("type", p.Type), new XAttribute("ise_id", p.IseId),
                        new XAttribute("value", p.Value), new XAttribute("valuetype", p.ValueType), new XAttribute("valueunit", p.ValueUnit),
                        new XAttribute("timestamp", p.Timestamp), new XAttribute("operations", p.Operations))))))));
        }
    }

    private XElement GroupList(string rootName, string elementName, IEnumerable<CcuGroup> groups, bool withAddress)
    {
        lock (_lock)
        {
            return new XElement(rootName, groups.Select(g => new XElement(elementName,
                new XAttribute("name", g.Name), new XAttribute("description", ""), new XAttribute("ise_id", g.IseId),
                g.Channels.Select(id => Data.Channels.FirstOrDefault(c => c.IseId == id)).Where(c => c != null).Select(c => new XElement("channel",
                    withAddress ? new XAttribute("address", c!.Address) : null, new XAttribute("ise_id", c!.IseId))))));
        }
    }

    private XElement ProgramList()
    {
        lock (_lock)
        {
            return new XElement("programList", Data.Programs.Select(p => new XElement("program",
                new XAttribute("id", p.Id), new XAttribute("active", Bool(p.Active)), new XAttribute("timestamp", 0),
                new XAttribute("name", p.Name), new XAttribute("description", ""), new XAttribute("visible", "true"),
                new XAttribute("operate", "true"))));
        }
    }

    private XElement SystemVariables(Func<CcuSystemVariable, bool> filter)
    {
        lock (_lock)
        {
            var variables = Data.SystemVariables.Where(filter).ToList();
            return new XElement("systemVariables", variables.Count == 0
                ? new XElement("not_found")
                : variables.Select(s => new XElement("systemVariable",
                    new XAttribute("name", s.Name), new XAttribute("variable", s.Value), new XAttribute("value", s.Value),
                    new XAttribute("ise_id", s.IseId), new XAttribute("unit", s.Unit), new XAttribute("type", s.ValueType),
                    new XAttribute("timestamp", s.Timestamp))));
        }
    }

    private XElement State(IEnumerable<int> ids)
    {
        lock (_lock)
        {
            var datapoints = ids.Select(id => (Id: id, Value: Data.Datapoints.FirstOrDefault(d => d.IseId == id)?.Value
                                                                ?? Data.SystemVariables.FirstOrDefault(s => s.IseId == id)?.Value))
                                .Where(d => d.Value != null)
                                .Select(d => new XElement("datapoint", new XAttribute("ise_id", d.Id), new XAttribute("value", d.Value!)))
                                .ToList();
            return new XElement("state", datapoints.Count == 0 ? new XElement("not_found") : datapoints);
        }
    }

    private XElement StateChange(HttpContext context, List<int> ids, string newValues)
    {
        var values = newValues.Split(',');
        var changed = new List<XElement>();
        var events = new List<CcuDatapoint>();

        lock (_lock)
        {
            for (var i = 0; i < ids.Count; i++)
            {
                var value = values.Length == 1 ? values[0] : i < values.Length ? values[i] : null;
                var datapoint = Data.Datapoints.FirstOrDefault(d => d.IseId == ids[i]);
                var variable = Data.SystemVariables.FirstOrDefault(s => s.IseId == ids[i]);
                if (value == null || (datapoint == null && variable == null))
                {
                    continue;
                }

                if (datapoint != null)
                {
                    datapoint.Value = CcuValues.Normalize(datapoint.ValueType, value);
                    datapoint.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    events.Add(datapoint);
                }
                else
                {
                    variable!.Value = CcuValues.Normalize(variable.ValueType, value);
                    variable.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }

                changed.Add(new XElement("changed", new XAttribute("id", ids[i]), new XAttribute("new_value", value)));
            }
        }

        // Like the CCU, the events follow the answer.
        context.Response.OnCompleted(async () =>
        {
            foreach (var datapoint in events)
            {
                await PostEventAsync(datapoint.Channel.Device.Interface, datapoint.Channel.Address, datapoint.Type, datapoint.Value, datapoint.ValueType);
            }
        });

        return new XElement("result", changed.Count == 0 ? new XElement("not_found") : changed);
    }

    private XElement RunProgram(List<int> ids)
    {
        var started = Data.Programs.Where(p => ids.Contains(p.Id)).ToList();
        // Starting a program here only records its id in ProgramRuns, while runprogram.cgi on a
        // real CCU executes the program's actions.
        started.ForEach(p => ProgramRuns.Enqueue(p.Id));
        return new XElement("result", started.Count == 0
            ? new XElement("not_found")
            : started.Select(p => new XElement("started", new XAttribute("program_id", p.Id))));
    }

    private XElement MasterValues(List<int> deviceIds, string requestedNames)
    {
        var names = requestedNames.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return new XElement("mastervalue", Data.Devices.Where(d => deviceIds.Contains(d.IseId)).Select(d => new XElement("device",
            new XAttribute("name", d.Name), new XAttribute("ise_id", d.IseId), new XAttribute("device_type", d.Type),
            d.MasterValues.Where(m => names.Contains(m.Key, StringComparer.OrdinalIgnoreCase))
             .Select(m => new XElement("mastervalue", new XAttribute("name", m.Key), new XAttribute("value", m.Value))))));
    }

    private XElement SystemNotifications()
    {
        lock (_lock)
        {
            return new XElement("systemNotification", Data.Datapoints
                .Where(d => d.Type is "UNREACH" or "STICKY_UNREACH" or "LOWBAT" or "CONFIG_PENDING" && d.Value == "true")
                .Select(d => new XElement("notification",
                    new XAttribute("ise_id", d.IseId), new XAttribute("name", d.Name), new XAttribute("type", d.Type),
                    new XAttribute("timestamp", d.Timestamp))));
        }
    }

    private IResult TokenCgi(string? sid, Func<XElement> answer)
    {
        var validSid = !string.IsNullOrEmpty(sid) && (sid == WebUiSessionId || _tokens.ContainsKey(sid));
        return Xml(validSid ? answer() : new XElement("not_authenticated"));
    }

    private XElement RegisterToken(string description)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        var token = RandomNumberGenerator.GetString(alphabet, 10);
        _tokens[token] = description;
        return new XElement("token", new XAttribute("desc", description), token);
    }

    private string KodiDiscovery()
        => JsonSerializer.Serialize(new
        {
            groups = new
            {
                id = 1,
                jsonrpc = "2.0",
                result = new { channelgroups = Data.KodiChannelGroups.Select(g => new { channelgroupid = g.Id, channeltype = g.Type, label = g.Label }) }
            },
            channels = Data.KodiChannelGroups.Select(g => new
            {
                group = new
                {
                    id = g.Id,
                    jsonrpc = "2.0",
                    result = new { channels = g.Channels.Select(c => new { channel = c.Name, channelid = c.Id, label = c.Name }) }
                }
            })
        });

    #endregion

    #region XML-RPC

    private async Task<IResult> XmlRpc(HttpContext context, string interfaceName)
    {
        if (RpcCredentials.TryGetValue(interfaceName, out var credentials)
            && context.Request.Headers.Authorization.ToString() != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)))
        {
            return Results.Unauthorized();
        }

        var body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
        string methodName;
        List<string?> parameters;
        try
        {
            (methodName, parameters) = CcuXmlRpc.ParseMethodCall(body);
        }
        catch (System.Xml.XmlException e)
        {
            return RpcAnswer(CcuXmlRpc.Fault(-1, e.Message));
        }

        var callbacks = Callbacks.GetOrAdd(interfaceName, _ => new ConcurrentDictionary<string, string>());
        switch (methodName)
        {
            case "init":
                var url = parameters.ElementAtOrDefault(0) ?? "";
                var interfaceId = parameters.ElementAtOrDefault(1);
                if (string.IsNullOrEmpty(interfaceId))
                {
                    callbacks.TryRemove(url, out _);
                }
                else
                {
                    callbacks[url] = interfaceId;
                }

                Logger.LogInformation("init {Interface}: {Url} = '{InterfaceId}'", interfaceName, url, interfaceId);
                return RpcAnswer(CcuXmlRpc.EmptyResponse());

            case "listDevices":
                List<CcuDevice> devices;
                lock (_lock)
                {
                    devices = Data.Devices.Where(d => d.Interface.Equals(interfaceName, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                return RpcAnswer(CcuXmlRpc.ListDevicesResponse(devices));

            case "ping":
                var callerId = parameters.ElementAtOrDefault(0) ?? "";
                context.Response.OnCompleted(() => PostEventAsync(interfaceName, "CENTRAL", "PONG", callerId, 20));
                return RpcAnswer(CcuXmlRpc.BooleanResponse(true));

            case "system.listMethods":
                // Only four methods are listed, while a real CCU interface process also offers
                // calls such as setValue, getValue and getParamset.
                return RpcAnswer("<?xml version=\"1.0\"?><methodResponse><params><param><value><array><data>"
                                 + "<value>init</value><value>listDevices</value><value>ping</value><value>system.listMethods</value>"
                                 + "</data></array></value></param></params></methodResponse>");

            // Any other method, including setValue or getParamset that a real CCU answers, gets
            // fault -1 here instead of acting on the device data.
            default:
                return RpcAnswer(CcuXmlRpc.Fault(-1, $"{methodName}: unknown method name"));
        }
    }

    /// <summary>
    /// Posts event(interfaceId, address, key, value) to every callback registered on the interface.
    /// </summary>
    /// <returns>The number of callbacks that accepted the event.</returns>
    private async Task<int> PostEventAsync(string interfaceName, string address, string key, string value, int valueType)
    {
        if (!Callbacks.TryGetValue(interfaceName, out var callbacks))
        {
            return 0;
        }

        var delivered = 0;
        foreach (var (url, interfaceId) in callbacks.ToArray())
        {
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            try
            {
                var httpClient = HttpClientFactory.CreateClient();
                httpClient.Timeout = TimeSpan.FromSeconds(5);
                var content = new StringContent(CcuXmlRpc.EventCall(interfaceId, address, key, value, valueType), Encoding.UTF8, "text/xml");
                using var response = await httpClient.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    delivered++;
                }
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                Logger.LogWarning("Event {Address}.{Key} to {Url} failed: {Message}", address, key, url, e.Message);
            }
        }

        return delivered;
    }

    private static IResult RpcAnswer(string xml)
        => Results.Text(xml, "text/xml", Encoding.UTF8);

    #endregion

    private static IResult Xml(XElement root)
        => Results.Bytes(Latin1.GetBytes("<?xml version='1.0' encoding='ISO-8859-1' ?>" + root.ToString(SaveOptions.DisableFormatting)),
                         "text/xml; charset=ISO-8859-1");

    private static List<int> Ids(string? commaSeparated)
        => (commaSeparated ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                 .Select(id => int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : -1)
                                 .Where(n => n >= 0)
                                 .ToList();

    private static string Bool(bool value) => value ? "true" : "false";

    private static string DeviceFlag(CcuDevice device, string type)
        => device.Channels.SelectMany(c => c.Datapoints).FirstOrDefault(p => p.Type == type)?.Value ?? "false";
}
