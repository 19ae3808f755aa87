// Stands in for the Pushover message API (a server, api.pushover.net), on the loopback endpoint of the settings
// StandIns:Pushover:Address and Port, with
// - POST /1/messages.json (form fields token, user, message and the optional priority, url, url_title, device, title, sound):
//   {"status":1,"request":"<id>"} when token, user and message are given, else 400 {"status":0,"errors":[…],"request":"<id>"};
// - GET /standin/messages: every message received, oldest first (time, status answered, form fields).

using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.Pushover;

/// <summary>
/// The Pushover stand-in: its settings, the messages it received and its routes.
/// </summary>
public sealed class PushoverStandIn(IConfiguration settings) : LoopbackStandIn(settings)
{
    private static readonly string[] RequiredFields = ["token", "user", "message"];

    /// <summary>
    /// Every message received, oldest first.
    /// </summary>
    private readonly ConcurrentQueue<ReceivedMessage> _received = new();

    public override void Map(WebApplication app)
    {
        app.MapPost("/1/messages.json", ReceiveAsync).RequireLocalEndpoint(Endpoint);
        MapRecords(app, "/standin/messages", _received);
    }

    private async Task<IResult> ReceiveAsync(HttpRequest request)
    {
        var fields = request.HasFormContentType
            ? (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString())
            : new Dictionary<string, string>();
        var errors = RequiredFields.Where(f => string.IsNullOrEmpty(fields.GetValueOrDefault(f))).Select(f => $"{f} is missing").ToArray();
        var status = errors.Length == 0 ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest;

        _received.Enqueue(new ReceivedMessage(DateTimeOffset.UtcNow, status, fields));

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
