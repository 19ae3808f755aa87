using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Tests.Support;

namespace GaldaRel.Tests.Router;

/// <summary>
/// Reads what the HConnect backend stand-in recorded (GET /standin/records).
/// </summary>
internal static class BackendRecords
{
    private static readonly HttpClient Client = new();

    /// <summary>
    /// Waits until the backend recorded a request of the kind whose body matches, and returns all bodies of that kind.
    /// </summary>
    public static async Task<List<JsonNode>> WaitForAsync(StandInsFixture standIns, string kind, Func<JsonNode, bool> match, int seconds = 40)
    {
        var url = $"{Url(standIns, "Backend")}/standin/records?kind={kind}";
        for (var end = DateTime.UtcNow.AddSeconds(seconds); ; await Task.Delay(250))
        {
            var bodies = (await Client.GetFromJsonAsync<JsonArray>(url))!.Select(r => r!["body"]!).ToList();
            if (bodies.Any(match) || DateTime.UtcNow > end)
            {
                return bodies;
            }
        }
    }

    /// <summary>
    /// The base URL of a stand-in of standins.json (Backend, OpenVpnAdmin).
    /// </summary>
    public static string Url(StandInsFixture standIns, string name)
        => $"http://{standIns.App.Configuration[$"StandIns:{name}:Address"]}:{standIns.App.Configuration[$"StandIns:{name}:Port"]}";

    /// <summary>
    /// Waits until the backend received the state of the user's CCU (SubmitHomematicStates).
    /// </summary>
    public static async Task<bool> StateReportedAsync(StandInsFixture standIns, string username, HomematicStatusEnum status)
        => (await WaitForAsync(standIns, "HomematicStates", body => HasState(body, username, status))).Any(body => HasState(body, username, status));

    /// <summary>
    /// True if the inventory (or state list) names the user with the value at the key.
    /// </summary>
    public static bool Names(JsonNode body, string username, string key, int value)
        => body.AsArray().Any(i => (string?)i!["Username"] == username && (int?)i[key] == value);

    private static bool HasState(JsonNode body, string username, HomematicStatusEnum status) => Names(body, username, "Status", (int)status);
}
