// Stands in for the Alexa Event Gateway (a server, Amazon's api.eu.amazonalexa.com/v3/events), on the loopback endpoint
// of the settings StandIns:AlexaEventGateway:Address and Port, with
// - POST EventPath (/v3/events): 202 Accepted for a well-formed event sent with a bearer token (JSON with an "event" object
//   holding a "header" with namespace, name, messageId and payloadVersion, and a "payload" object); 401 without a bearer
//   token; 400 for a body that is no such event. Error answers carry the gateway's body {"header":{"namespace":"System",
//   "name":"Exception","messageId"},"payload":{"code","description"}};
// - GET /standin/events: every request received on EventPath, oldest first (time, status answered, bearer token, header
//   namespace and name, endpoint id, body); DELETE /standin/events forgets them.

using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.AlexaEventGateway;

/// <summary>
/// The Alexa Event Gateway stand-in: its settings, the events it received and its routes.
/// </summary>
public sealed class AlexaEventGatewayStandIn : IStandIn
{
    public AlexaEventGatewayStandIn(IConfiguration settings)
    {
        Address = IPAddress.Parse(settings["Address"] ?? "127.0.0.1");
        Port = settings.GetValue("Port", 8210);
        EventPath = settings["EventPath"] ?? "/v3/events";
    }

    public IPAddress Address { get; }

    public int Port { get; }

    /// <summary>
    /// The path events are posted to.
    /// </summary>
    public string EventPath { get; }

    /// <summary>
    /// Every request received on the event path, oldest first.
    /// </summary>
    public ConcurrentQueue<ReceivedEvent> Received { get; } = new();

    public IEnumerable<IPEndPoint> Endpoints => [new IPEndPoint(Address, Port)];

    public void Map(WebApplication app)
    {
        var endpoint = new IPEndPoint(Address, Port);

        app.MapPost(EventPath, ReceiveAsync).RequireLocalEndpoint(endpoint);
        app.MapGet("/standin/events", () => Results.Json(Received.ToArray())).RequireLocalEndpoint(endpoint);
        app.MapDelete("/standin/events", () =>
            {
                Received.Clear();
                return Results.NoContent();
            })
           .RequireLocalEndpoint(endpoint);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request)
    {
        var body = await new StreamReader(request.Body).ReadToEndAsync();

        var authorization = request.Headers.Authorization.ToString();
        var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization["Bearer ".Length..].Trim() : "";

        JsonNode? json;
        try
        {
            json = JsonNode.Parse(body);
        }
        catch (System.Text.Json.JsonException)
        {
            json = null;
        }

        var alexaEvent = (json as JsonObject)?["event"] as JsonObject;
        var header = alexaEvent?["header"] as JsonObject;

        var (status, result) = token.Length == 0
            ? (StatusCodes.Status401Unauthorized, Error(StatusCodes.Status401Unauthorized, "INVALID_ACCESS_TOKEN_EXCEPTION", "The request has no bearer token."))
            : !IsEvent(header, alexaEvent)
                ? (StatusCodes.Status400BadRequest, Error(StatusCodes.Status400BadRequest, "INVALID_REQUEST_EXCEPTION", "The body is no Alexa event."))
                : (StatusCodes.Status202Accepted, Results.StatusCode(StatusCodes.Status202Accepted));

        Received.Enqueue(new ReceivedEvent(DateTimeOffset.UtcNow, status, token, Text(header?["namespace"]), Text(header?["name"]),
                                           Text((alexaEvent?["endpoint"] as JsonObject)?["endpointId"]), json ?? JsonValue.Create(body)));

        return result;
    }

    private static bool IsEvent(JsonObject? header, JsonObject? alexaEvent)
        => header != null
           && new[] { "namespace", "name", "messageId", "payloadVersion" }.All(key => !string.IsNullOrEmpty(Text(header[key])))
           && alexaEvent?["payload"] is JsonObject;

    private static string? Text(JsonNode? node)
        => node is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static IResult Error(int status, string code, string description)
        => Results.Json(new
        {
            header = new { @namespace = "System", name = "Exception", messageId = Guid.NewGuid().ToString() },
            payload = new { code, description }
        }, statusCode: status);
}

/// <summary>
/// A request received on the event path.
/// </summary>
/// <param name="ReceivedAt">When it arrived</param>
/// <param name="Status">The HTTP status answered</param>
/// <param name="Token">The bearer token ("" if none)</param>
/// <param name="Namespace">event.header.namespace</param>
/// <param name="Name">event.header.name</param>
/// <param name="EndpointId">event.endpoint.endpointId (none for AddOrUpdateReport and DeleteReport)</param>
/// <param name="Body">The body as JSON (a JSON string if it was no JSON)</param>
public sealed record ReceivedEvent(DateTimeOffset ReceivedAt, int Status, string Token, string? Namespace, string? Name, string? EndpointId, JsonNode? Body);
