// Stand-ins for the outside hosts of the GaldaRel gateway: what every stand-in provides to the host program, and the base
// of the stand-ins on one loopback endpoint.

using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns;

/// <summary>
/// A stand-in for one outside host. It owns its loopback endpoints; requests are routed to it by their local endpoint.
/// </summary>
public interface IStandIn
{
    /// <summary>
    /// The loopback endpoints (address and port) the stand-in listens on.
    /// </summary>
    IEnumerable<IPEndPoint> Endpoints { get; }

    /// <summary>
    /// Maps the routes of the stand-in; each route is bound to one of its endpoints with <see cref="LocalEndpointRouting.RequireLocalEndpoint{TBuilder}"/>.
    /// </summary>
    void Map(WebApplication app);
}

/// <summary>
/// A stand-in on the one loopback endpoint of its settings Address and Port.
/// </summary>
public abstract class LoopbackStandIn(IConfiguration settings) : IStandIn
{
    /// <summary>
    /// The endpoint of the settings Address and Port.
    /// </summary>
    protected IPEndPoint Endpoint { get; } = new(IPAddress.Parse(settings["Address"]!), settings.GetValue<int>("Port"));

    public IEnumerable<IPEndPoint> Endpoints => [Endpoint];

    public abstract void Map(WebApplication app);

    /// <summary>
    /// Maps GET <paramref name="path"/> on the endpoint: the records, oldest first.
    /// </summary>
    protected void MapRecords<TRecord>(WebApplication app, string path, IEnumerable<TRecord> records)
        => app.MapGet(path, () => Results.Json(records.ToArray())).RequireLocalEndpoint(Endpoint);

    /// <summary>
    /// The text of a JSON string value, null for anything else.
    /// </summary>
    protected static string? Text(JsonNode? node)
        => node is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    /// <summary>
    /// Reads the body as JSON, or as a JSON string if it is no JSON.
    /// </summary>
    protected static async Task<JsonNode?> ReadJsonAsync(HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        try
        {
            return JsonNode.Parse(text);
        }
        catch (JsonException)
        {
            return JsonValue.Create(text);
        }
    }
}
