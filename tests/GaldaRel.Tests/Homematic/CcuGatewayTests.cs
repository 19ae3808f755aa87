using System.Globalization;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Controllers;
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.ConnectedDevices.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GaldaRel.Tests.Homematic;

/// <summary>
/// CcuGateway from the program's services against the CCU stand-in: discovery, Alexa endpoints, values, failure, state cache.
/// </summary>
[Collection(SystemCollection.Name)]
public class CcuGatewayTests : IClassFixture<GatewayServicesFixture>
{
    private readonly GatewayServicesFixture _services;
    private readonly StandInsFixture _standIns;

    public CcuGatewayTests(SystemFixture system, GatewayServicesFixture services)
    {
        _standIns = system.StandIns;
        _services = services;
    }

    /// <summary>
    /// Maps each exposed endpoint's endpointId to its capability interface names in the order the
    /// gateway returns them, so the assertions also check that order; the first argument is null
    /// and the four out values are discarded.
    /// </summary>
    private Dictionary<string, string[]> Endpoints(params string[] scopes)
        => _services.Gateway.GetEndpointsToExpose(null, out _, out _, out _, out _, scopes)
                    .Select(JObject.FromObject)
                    .ToDictionary(e => (string)e["endpointId"]!, e => e["capabilities"]!.Select(c => (string)c["interface"]!).ToArray());

    [Fact]
    public async Task DiscoveryReadsTheStandInAndExposesAnEndpointPerOperableChannel()
    {
        var gateway = _services.Gateway;
        Assert.Equal(DeviceConfigStreamStateEnum.Success, _services.Discovery.StreamState);
        Assert.Equal(_standIns.Ccu.Data.Devices.Count, gateway.DiscoveredDevices.Count(d => d.ApplianceId.StartsWith("LEQ")));

        // the main user sees the channels without scope; the blind is in the room "Scope:Eltern"
        Assert.Equal(new Dictionary<string, string[]>
        {
            ["LEQ0000001:1_1"] = ["Alexa", "Alexa.PowerController"],
            ["LEQ0000002:1_1"] = ["Alexa", "Alexa.PowerController", "Alexa.BrightnessController"],
            ["LEQ0000003:4_1"] = ["Alexa", "Alexa.ThermostatController", "Alexa.PowerController", "Alexa.TemperatureSensor"],
        }, Endpoints());
        // Requested with the scope Eltern, the blind must expose the mode, toggle and range
        // controllers in this order.
        Assert.Equal(["Alexa", "Alexa.ModeController", "Alexa.ToggleController", "Alexa.RangeController"], Endpoints("Eltern")["LEQ0000004:1_1"]);

        var values = await gateway.GetHomematicValues(1011, 1031, 1052);
        Assert.Equal(new[] { 1011, 1031, 1052 }.ToDictionary(id => $"{id}", id => _standIns.Ccu.GetValue(id)), values);
    }

    /// <summary>
    /// The device discovery of a gateway of another <paramref name="user"/>, set up and added as Program.cs does it on the program's settings
    /// with the client <paramref name="settings"/> on top.
    /// </summary>
    private async Task<(ICcuGateway Gateway, DeviceConfigStreams Streams)> DiscoverAsync(string user, Dictionary<string, string?> settings)
    {
        // Each call gets its own temporary folder for the settings file, which is deleted in
        // finally together with the gateway and its configuration.
        var folder = Directory.CreateTempSubdirectory("galdarel-core-").FullName;
        var directory = _services.Services.GetRequiredService<IHConnectClientDirectory>();
        try
        {
            // Writes the user into the caller's dictionary, so the configuration built next
            // carries this user name.
            settings["Configuration:Username"] = user;
            Assert.True(await directory.SingleConfigurationSetup(GatewayServicesFixture.Configuration(settings), user, Path.Combine(folder, "appsettings.json")));
            Assert.True(directory.TryGetGateway(user, out var gateway));
            // The discovery runs after AddGateway, and finally removes the gateway again, so
            // callers may only inspect the returned gateway's discovered devices and the discovery
            // result.
            await directory.AddGateway(user, gateway);
            return (gateway, await gateway.DiscoverDevices(gateway.CreateClientLogger(LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery), false));
        }
        finally
        {
            await directory.RemoveGateway(user);
            directory.RemoveConfiguration(user, true);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task UnreachableCcuGivesNetworkFailureMappedToAccessFailed()
    {
        var (_, streams) = await DiscoverAsync("unreachable@galdarel.local", new() { ["Configuration:HomematicHostname"] = "127.0.0.3" });

        Assert.Equal((DeviceConfigStreamStateEnum.Failure, DeviceConfigApiStateEnum.NetworkFailure), (streams.StreamState, streams.ApiState));
        Assert.Equal(HomematicStatusEnum.AccessFailed, streams.ApiState.ToHConnectStatus());
    }

    [Fact]
    public async Task ChannelOfANameReversalWithAnInvalidPatternKeepsItsOwnName()
    {
        var (gateway, streams) = await DiscoverAsync("namereversal@galdarel.local", new()
        {
            ["Configuration:NameReversals:0:NameReversalName"] = "Lampen",
            ["Configuration:NameReversals:0:Names:0"] = "Stehlampe",
            ["Configuration:NameReversals:0:ReversalPattern"] = "{name}",
        });

        Assert.Equal(DeviceConfigStreamStateEnum.Success, streams.StreamState);
        // With the pattern {name}, the channel must keep its own name while the discovery still
        // succeeds.
        Assert.Equal("Stehlampe Wohnzimmer", Assert.Single(gateway.DiscoveredDevices, d => d.ApplianceId == "LEQ0000001:1_1").FriendlyName);
    }

    [Theory]
    [InlineData("de-DE")]
    [InlineData("en-US")]
    public void StateCacheKeepsDecimalValuesInAnyCulture(string culture)
    {
        var user = _services.Gateway.ClientConfiguration.Username;
        var states = _services.Gateway.DeviceStateList;
        var current = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, yet both cultures must store and return
        // values with a point.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            // a value the gateway set (statechange) and a CCU event of the thermostat's SET_TEMPERATURE
            states.UpdateDatapointValue(user, "1031", "0.5");
            // The CCU event's double "22.500000" is expected to come back shortened to "22.5".
            states.UpdateDatapointValue(user, new HomematicEvent { DeviceAddress = "LEQ0000003:4", EventKey = "SET_TEMPERATURE", EventValue = "22.500000", EventValueType = "double" });

            Assert.Equal("0.5", states.GetValue(user, "1031"));
            Assert.Equal("22.5", states.GetDatapointValue(user, "LEQ0000003:4", "SET_TEMPERATURE"));
        }
        finally
        {
            // CurrentCulture is restored so that the rest of the run does not see the changed
            // culture.
            CultureInfo.CurrentCulture = current;
        }
    }
}
