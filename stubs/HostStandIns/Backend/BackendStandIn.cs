// Stands in for the HConnect backend (a server, the cloud service of the gateway), on the loopback endpoint of the settings
// StandIns:Backend:Address and Port, with the routes of the gateway's backend client (settings ApiClients:BackendApiClient)
// and the client configurations of Backend/client-configurations.json.
// Every route under /api needs a basic authorization (the gateway's account and secret), else it answers 401.
// - GET api/router/clientconfiguration?username&homematicHostname: {HasFailure, FailureMessage, ConfigurationFileContent} with the
//   client's appsettings.json from the data file (per VPN user), its Configuration:HomematicHostname set to the
//   homematicHostname sent (the VPN address of the client's CCU); an unknown user gets HasFailure;
// - GET api/router/virtualhuedevices?username: {"hueLights":[...]} from the data file (none if it holds none);
// - POST api/events/homematic|watchedchannel|sms, api/router/information, api/router/connectionflooding?username,
//   api/homematic/states, api/alexa/eventgatewaylog: recorded, 204;
// - POST api/router/vpnclients/initial|openvpnclients/initial|vpnclients/update?routerId: recorded, answers a text;
// - GET /standin/records[?kind=HomematicStates]: everything recorded (client configurations served included), oldest first.

using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.Backend;

/// <summary>
/// The HConnect backend stand-in: its settings, its client configurations, what it recorded and its routes.
/// </summary>
public sealed class BackendStandIn(IConfiguration settings) : LoopbackStandIn(settings)
{
    private readonly JsonObject _data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Backend/client-configurations.json")),
                                                       documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();

    /// <summary>
    /// Everything the backend received, oldest first.
    /// </summary>
    private readonly ConcurrentQueue<BackendRecord> _records = new();

    public override void Map(WebApplication app)
    {
        var api = app.MapGroup("/api").RequireLocalEndpoint(Endpoint).AddEndpointFilter(async (context, next) =>
            Account(context.HttpContext.Request) == null ? Results.Unauthorized() : await next(context));

        api.MapGet("/router/clientconfiguration", (HttpRequest request, string? username, string? homematicHostname) =>
        {
            Record(request, "ClientConfiguration", JsonValue.Create(username));
            if (Clients()[username ?? ""]?.DeepClone() is not JsonObject settings)
            {
                return Results.Json(new { HasFailure = true, FailureMessage = $"No client configuration for '{username}'", ConfigurationFileContent = (string?)null });
            }

            if (!string.IsNullOrEmpty(homematicHostname) && settings["Configuration"] is JsonObject configuration)
            {
                configuration["HomematicHostname"] = homematicHostname;
            }

            return Results.Json(new { HasFailure = false, FailureMessage = (string?)null, ConfigurationFileContent = settings.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) });
        });
        api.MapGet("/router/virtualhuedevices", (string? username) =>
            Results.Json(new JsonObject { ["hueLights"] = (_data["VirtualHueDevices"]?[username ?? ""] ?? new JsonArray()).DeepClone() }));

        foreach (var (path, kind) in new[]
                 {
                     ("/events/homematic", "HomematicEvent"), ("/events/watchedchannel", "WatchedChannelEvent"), ("/events/sms", "SmsEvent"),
                     ("/router/information", "RouterInformation"), ("/router/connectionflooding", "ConnectionFlooding"),
                     ("/homematic/states", "HomematicStates"), ("/alexa/eventgatewaylog", "AlexaEventGatewayEventLog")
                 })
        {
            api.MapPost(path, async (HttpRequest request) =>
            {
                Record(request, kind, await ReadJsonAsync(request));
                return Results.NoContent();
            });
        }

        foreach (var (path, kind) in new[]
                 {
                     ("/router/vpnclients/initial", "InitialVpnClientInventory"), ("/router/openvpnclients/initial", "InitialOpenVpnClientInventory"),
                     ("/router/vpnclients/update", "UpdateVpnClientInventory")
                 })
        {
            api.MapPost(path, async (HttpRequest request, string? routerId) =>
            {
                var clients = await ReadJsonAsync(request);
                Record(request, kind, clients);
                return Results.Text($"Router '{routerId}': {(clients as JsonArray)?.Count ?? 0} vpn clients received");
            });
        }

        app.MapGet("/standin/records", (string? kind) => Results.Json(_records.Where(r => kind == null || r.Kind == kind).ToArray()))
           .RequireLocalEndpoint(Endpoint);
    }

    private JsonObject Clients() => _data["ClientConfigurations"] as JsonObject ?? new JsonObject();

    private void Record(HttpRequest request, string kind, JsonNode? body)
        => _records.Enqueue(new BackendRecord(DateTimeOffset.UtcNow, kind, Account(request) ?? "", request.QueryString.Value ?? "", body));

    /// <summary>
    /// The account of the basic authorization, null if the request has none.
    /// </summary>
    private static string? Account(HttpRequest request)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var authorization)
            || !"Basic".Equals(authorization.Scheme, StringComparison.OrdinalIgnoreCase) || authorization.Parameter == null)
        {
            return null;
        }

        try
        {
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Parameter));
            var separator = credentials.IndexOf(':');
            return separator > 0 ? credentials[..separator] : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}

/// <summary>
/// A request the backend stand-in received.
/// </summary>
/// <param name="ReceivedAt">When it arrived</param>
/// <param name="Kind">What it was: the name of the backend endpoint (HomematicStates, UpdateVpnClientInventory, ClientConfiguration, ...)</param>
/// <param name="Account">The account of its basic authorization</param>
/// <param name="Query">Its query string (routerId, username, ...)</param>
/// <param name="Body">Its body as JSON (the username for a client configuration)</param>
public sealed record BackendRecord(DateTimeOffset ReceivedAt, string Kind, string Account, string Query, JsonNode? Body);
