// Stands in for the IFTTT webhooks service (a server, maker.ifttt.com), on the loopback endpoint of the settings
// StandIns:Ifttt:Address and Port, with
// - POST /trigger/{event}/with/key/{key} (optional JSON body {"value1","value2","value3"}):
//   200 "Congratulations! You've fired the {event} event";
// - GET /standin/triggers: every trigger received, oldest first (time, event, key, values); DELETE /standin/triggers forgets them.

using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.Ifttt;

/// <summary>
/// The IFTTT stand-in: its settings, the triggers it received and its routes.
/// </summary>
public sealed class IftttStandIn : IStandIn
{
    public IftttStandIn(IConfiguration settings)
    {
        Address = IPAddress.Parse(settings["Address"] ?? "127.0.0.1");
        Port = settings.GetValue("Port", 9104);
    }

    public IPAddress Address { get; }

    public int Port { get; }

    /// <summary>
    /// Every trigger received, oldest first.
    /// </summary>
    public ConcurrentQueue<ReceivedTrigger> Received { get; } = new();

    public IEnumerable<IPEndPoint> Endpoints => [new IPEndPoint(Address, Port)];

    public void Map(WebApplication app)
    {
        var endpoint = new IPEndPoint(Address, Port);

        app.MapPost("/trigger/{eventName}/with/key/{key}", ReceiveAsync).RequireLocalEndpoint(endpoint);
        app.MapGet("/standin/triggers", () => Results.Json(Received.ToArray())).RequireLocalEndpoint(endpoint);
        app.MapDelete("/standin/triggers", () =>
            {
                Received.Clear();
                return Results.NoContent();
            })
           .RequireLocalEndpoint(endpoint);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request, string eventName, string key)
    {
        var body = await new StreamReader(request.Body).ReadToEndAsync();
        JsonObject? values;
        try
        {
            values = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            values = null;
        }

        Received.Enqueue(new ReceivedTrigger(DateTimeOffset.UtcNow, eventName, key,
                                             Value(values, "value1"), Value(values, "value2"), Value(values, "value3")));

        return Results.Text($"Congratulations! You've fired the {eventName} event");
    }

    private static string? Value(JsonObject? values, string name)
        => values?[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;
}

/// <summary>
/// A trigger received on /trigger/{event}/with/key/{key}.
/// </summary>
/// <param name="ReceivedAt">When it arrived</param>
/// <param name="EventName">The event name of the path</param>
/// <param name="Key">The webhooks key of the path</param>
/// <param name="Value1">value1 of the body</param>
/// <param name="Value2">value2 of the body</param>
/// <param name="Value3">value3 of the body</param>
public sealed record ReceivedTrigger(DateTimeOffset ReceivedAt, string EventName, string Key, string? Value1, string? Value2, string? Value3);
