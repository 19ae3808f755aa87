// Stands in for the Alexa Event Gateway (a server, Amazon's api.eu.amazonalexa.com/v3/events), on the loopback endpoint
// of the settings StandIns:AlexaEventGateway:Address and Port, with
// - POST /v3/events: 202 Accepted for a well-formed event sent with a bearer token (JSON with an "event" object
//   holding a "header" with namespace, name, messageId and payloadVersion, and a "payload" object); 401 without a bearer
//   token; 400 for a body that is no such event. Error answers carry the gateway's body {"header":{"namespace":"System",
//   "name":"Exception","messageId"},"payload":{"code","description"}};
// - GET /standin/events: every request received on /v3/events, oldest first (time, status answered, bearer token, header
//   namespace and name, endpoint id, body).

using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.AlexaEventGateway;

/// <summary>
/// The Alexa Event Gateway stand-in: its settings, the events it received and its routes.
/// </summary>
public sealed class AlexaEventGatewayStandIn(IConfiguration settings) : LoopbackStandIn(settings)
{
    /// <summary>
    /// Every request received on the event path, oldest first.
    /// </summary>
    private readonly ConcurrentQueue<ReceivedEvent> _received = new();

    public override void Map(WebApplication app)
    {
        app.MapPost("/v3/events", ReceiveAsync).RequireLocalEndpoint(Endpoint);
        MapRecords(app, "/standin/events", _received);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request)
    {
        var json = await ReadJsonAsync(request);

        var authorization = request.Headers.Authorization.ToString();
        var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization["Bearer ".Length..].Trim() : "";

        var alexaEvent = (json as JsonObject)?["event"] as JsonObject;
        var header = alexaEvent?["header"] as JsonObject;

        var (status, result) = token.Length == 0
            ? (StatusCodes.Status401Unauthorized, Error(StatusCodes.Status401Unauthorized, "INVALID_ACCESS_TOKEN_EXCEPTION", "The request has no bearer token."))
            : !IsEvent(header, alexaEvent)
                ? (StatusCodes.Status400BadRequest, Error(StatusCodes.Status400BadRequest, "INVALID_REQUEST_EXCEPTION", "The body is no Alexa event."))
                : (StatusCodes.Status202Accepted, Results.StatusCode(StatusCodes.Status202Accepted));

        _received.Enqueue(new ReceivedEvent(DateTimeOffset.UtcNow, status, token, Text(header?["namespace"]), Text(header?["name"]),
                                            Text((alexaEvent?["endpoint"] as JsonObject)?["endpointId"]), json));

        return result;
    }

    private static bool IsEvent(JsonObject? header, JsonObject? alexaEvent)
        => header != null
           && new[] { "namespace", "name", "messageId", "payloadVersion" }.All(key => !string.IsNullOrEmpty(Text(header[key])))
           && alexaEvent?["payload"] is JsonObject;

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
