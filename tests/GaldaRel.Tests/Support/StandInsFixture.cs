using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using HostStandIns;
using HostStandIns.Ccu;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// Runs the stand-ins of the outside hosts (stubs/HostStandIns) in-process. They own fixed loopback ports, so the collection
/// fixtures that hold them (<see cref="SystemFixture"/> of the collections System and Discovery) share one instance, started by
/// the first holder and stopped by the last.
/// </summary>
public sealed class StandInsFixture : IAsyncLifetime
{
    /// <summary>
    /// Limit for the polling in RecordsAsync; once it has passed, the next empty poll fails the
    /// test instead of waiting longer.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);
    /// <summary>
    /// Serializes start and stop, since several fixtures share the one static app and its holder
    /// count.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static readonly HttpClient Http = new();
    private static WebApplication? _app;
    private static int _holders;

    /// <summary>
    /// Used before the first InitializeAsync or after the last DisposeAsync, this throws a
    /// NullReferenceException at the first member access.
    /// </summary>
    private static WebApplication App => _app!;

    /// <summary>
    /// The Homematic CCU stand-in (address, ports, device data, stored values, registered callbacks and tokens).
    /// </summary>
    public CcuStandIn Ccu => App.Services.GetRequiredService<CcuStandIn>();

    /// <summary>
    /// The host of the CCU stand-in, as the gateway's settings name it (e.g. 127.0.0.2).
    /// </summary>
    public string CcuHost => Ccu.Address.ToString();

    /// <summary>
    /// Sets a value on the CCU stand-in through statechange.cgi (it posts the change as an event to the registered callbacks).
    /// </summary>
    public async Task StateChangeAsync(int iseId, string value)
        => (await Http.GetAsync($"http://{CcuHost}:{Ccu.XmlApiPort}/addons/xmlapi/statechange.cgi?ise_id={iseId}&new_value={value}")).EnsureSuccessStatusCode();

    /// <summary>
    /// The base URL of a stand-in of standins.json (AlexaEventGateway, Backend, OpenVpnAdmin, Pushover, Ifttt).
    /// </summary>
    public string Url(string name) => $"http://{App.Configuration[$"StandIns:{name}:Address"]}:{App.Configuration[$"StandIns:{name}:Port"]}";

    /// <summary>
    /// The records that a stand-in lists at the path and that match, once there are at least <paramref name="count"/>; with 0 at once.
    /// </summary>
    public async Task<List<JsonNode>> RecordsAsync(string name, string path, Func<JsonNode, bool> match, int count = 1)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            // Fetches the whole list again on each poll and filters it here, so records that
            // arrived earlier count as well.
            var records = (await Http.GetFromJsonAsync<JsonArray>(Url(name) + path))!.Select(r => r!).Where(match).ToList();
            if (records.Count >= count)
            {
                return records;
            }

            // Checked before the delay: a test fails about 90 s after its first poll, and only if
            // it has too few matches by then.
            Assert.True(stopwatch.Elapsed < Timeout, $"{count} matching record(s) of {name}{path} not received");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// The events that the Event Gateway stand-in accepted (202) with the token (all names if none given, and matching if a
    /// match is given), once there are at least <paramref name="count"/>; with 0 at once.
    /// </summary>
    public async Task<List<JsonNode>> EventsAsync(string token, string? name = null, int count = 1, Func<JsonNode, bool>? match = null)
    {
        var events = await RecordsAsync("AlexaEventGateway", "/standin/events",
                                        e => (string?)e["token"] == token && (name == null || (string?)e["name"] == name) && (match == null || match(e)), count);
        // The filter does not look at the status, so a matching event with any status other than
        // 202 fails the test instead of being skipped.
        Assert.All(events, e => Assert.Equal(202, (int)e["status"]!));
        return events;
    }

    /// <summary>
    /// The bodies of the backend's records of the kind that match, once there is one.
    /// </summary>
    public async Task<List<JsonNode>> BackendRecordsAsync(string kind, Func<JsonNode, bool> match)
        => (await RecordsAsync("Backend", $"/standin/records?kind={kind}", r => match(r["body"]!))).Select(r => r["body"]!).ToList();

    /// <summary>
    /// Waits until the backend received the state of the user's CCU (SubmitHomematicStates).
    /// </summary>
    public Task StateReportedAsync(string username, HomematicStatusEnum status)
        => BackendRecordsAsync("HomematicStates", body => Names(body, username, "Status", (int)status));

    /// <summary>
    /// True if the inventory (or state list) names the user with the value at the key.
    /// </summary>
    public static bool Names(JsonNode body, string username, string key, int value)
        => body.AsArray().Any(i => (string?)i!["Username"] == username && (int?)i[key] == value);

    /// <summary>
    /// Removes the callbacks that a program with the XML-RPC port registered on the CCU stand-in.
    /// </summary>
    internal static void ForgetCallbacks(int rpcPort)
    {
        foreach (var callbacks in _app?.Services.GetRequiredService<CcuStandIn>().Callbacks.Values ?? [])
        {
            foreach (var url in callbacks.Keys.Where(u => u.Contains($":{rpcPort}/")))
            {
                callbacks.TryRemove(url, out _);
            }
        }
    }

    public async Task InitializeAsync()
    {
        await Gate.WaitAsync();
        try
        {
            // Only the first holder builds and starts the app; later holders reuse it.
            if (_holders == 0)
            {
                _app = StandInHost.Build([], new Dictionary<string, string?> { ["Logging:LogLevel:Default"] = "Warning" });
                await _app.StartAsync();
            }

            // Counted only after a successful start.
            _holders++;
        }
        finally
        {
            Gate.Release();
        }
    }

    public async Task DisposeAsync()
    {
        await Gate.WaitAsync();
        try
        {
            // Only the last holder stops it; clearing _app lets a later first holder build a fresh
            // app on the same ports.
            if (--_holders == 0)
            {
                await _app!.StopAsync();
                await _app.DisposeAsync();
                _app = null;
            }
        }
        finally
        {
            Gate.Release();
        }
    }
}
