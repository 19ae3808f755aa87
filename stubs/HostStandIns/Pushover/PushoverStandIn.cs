// Stands in for the Pushover message API (a server, api.pushover.net), on the loopback endpoint of the settings
// StandIns:Pushover:Address and Port, with
// - POST /1/messages.json (form fields token, user, message and the optional priority, url, url_title, device, title, sound):
//   {"status":1,"request":"<id>"} when token, user and message are given, else 400 {"status":0,"errors":[…],"request":"<id>"};
// - GET /standin/messages: every message received, oldest first (time, status answered, form fields); DELETE /standin/messages
//   forgets them.

using System.Collections.Concurrent;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.Pushover;

/// <summary>
/// The Pushover stand-in: its settings, the messages it received and its routes.
/// </summary>
public sealed class PushoverStandIn : IStandIn
{
    private static readonly string[] RequiredFields = ["token", "user", "message"];

    public PushoverStandIn(IConfiguration settings)
    {
        Address = IPAddress.Parse(settings["Address"] ?? "127.0.0.1");
        Port = settings.GetValue("Port", 9103);
    }

    public IPAddress Address { get; }

    public int Port { get; }

    /// <summary>
    /// Every message received, oldest first.
    /// </summary>
    public ConcurrentQueue<ReceivedMessage> Received { get; } = new();

    public IEnumerable<IPEndPoint> Endpoints => [new IPEndPoint(Address, Port)];

    public void Map(WebApplication app)
    {
        var endpoint = new IPEndPoint(Address, Port);

        app.MapPost("/1/messages.json", ReceiveAsync).RequireLocalEndpoint(endpoint);
        app.MapGet("/standin/messages", () => Results.Json(Received.ToArray())).RequireLocalEndpoint(endpoint);
        app.MapDelete("/standin/messages", () =>
            {
                Received.Clear();
                return Results.NoContent();
            })
           .RequireLocalEndpoint(endpoint);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request)
    {
        var fields = request.HasFormContentType
            ? (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString())
            : new Dictionary<string, string>();
        var errors = RequiredFields.Where(f => string.IsNullOrEmpty(fields.GetValueOrDefault(f))).Select(f => $"{f} is missing").ToArray();
        var status = errors.Length == 0 ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest;

        Received.Enqueue(new ReceivedMessage(DateTimeOffset.UtcNow, status, fields));

        var requestId = Guid.NewGuid().ToString();
        return errors.Length == 0
            ? Results.Json(new { status = 1, request = requestId })
            : Results.Json(new { status = 0, errors, request = requestId }, statusCode: status);
    }
}

/// <summary>
/// A message received on /1/messages.json.
/// </summary>
/// <param name="ReceivedAt">When it arrived</param>
/// <param name="Status">The HTTP status answered</param>
/// <param name="Fields">The form fields (token, user, message, title, …)</param>
public sealed record ReceivedMessage(DateTimeOffset ReceivedAt, int Status, IReadOnlyDictionary<string, string> Fields);
