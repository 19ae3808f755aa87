// Stands in for the IFTTT webhooks service (a server, maker.ifttt.com), on the loopback endpoint of the settings
// StandIns:Ifttt:Address and Port, with
// - POST /trigger/{event}/with/key/{key} (optional JSON body {"value1","value2","value3"}):
//   200 "Congratulations! You've fired the {event} event";
// - GET /standin/triggers: every trigger received, oldest first (time, event, key, values).

using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.Ifttt;

/// <summary>
/// The IFTTT stand-in: its settings, the triggers it received and its routes.
/// </summary>
public sealed class IftttStandIn(IConfiguration settings) : LoopbackStandIn(settings)
{
    /// <summary>
    /// Every trigger received, oldest first.
    /// </summary>
    private readonly ConcurrentQueue<ReceivedTrigger> _received = new();

    public override void Map(WebApplication app)
    {
        app.MapPost("/trigger/{eventName}/with/key/{key}", ReceiveAsync).RequireLocalEndpoint(Endpoint);
        MapRecords(app, "/standin/triggers", _received);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request, string eventName, string key)
    {
        var values = await ReadJsonAsync(request) as JsonObject;

        _received.Enqueue(new ReceivedTrigger(DateTimeOffset.UtcNow, eventName, key,
                                              Text(values?["value1"]), Text(values?["value2"]), Text(values?["value3"])));

        return Results.Text($"Congratulations! You've fired the {eventName} event");
    }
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
