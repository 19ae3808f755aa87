using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.Router;

[Collection(SystemCollection.Name)]
public class SelfHostedGatewayTests(SystemFixture system)
{
    private const string Username = "selfhosted@galdarel.local";

    [Fact]
    public async Task ConfiguredCcuIsInitializedAndDiscoveredAndItsStateReachesTheBackend()
    {
        // Available: the device discovery succeeded
        Assert.True(await BackendRecords.StateReportedAsync(system.StandIns, Username, HomematicStatusEnum.Available), system.Gateway.Output);

        Assert.Contains(system.StandIns.Ccu.Callbacks["BidCos-RF"].Values, id => id.Contains(Username));
    }

    [Fact]
    public async Task GatewayWatcherReportsConnectedForAReachableCcuAndDisconnectedForAnUnreachableOne()
    {
        Assert.True(await BackendRecords.StateReportedAsync(system.StandIns, Username, HomematicStatusEnum.Connected), system.Gateway.Output);

        // a self-hosted gateway is pinged when the program starts; nothing listens on 127.0.0.3
        var unreachable = new GaldaRelHostFixture(new()
        {
            ["Configuration:Username"] = "unreachable@galdarel.local",
            ["Configuration:HomematicHostname"] = "127.0.0.3",
        });
        try
        {
            await unreachable.InitializeAsync();
            Assert.True(await BackendRecords.StateReportedAsync(system.StandIns, "unreachable@galdarel.local", HomematicStatusEnum.Disconnected), unreachable.Output);
        }
        finally
        {
            await unreachable.DisposeAsync();
        }
    }
}
