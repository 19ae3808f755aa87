/*
 * Checks the self-hosted gateway of the shared SystemFixture. Its account must reach Available and
 * be registered for BidCos-RF callbacks on the CCU. Its watcher must report Connected for it and
 * Disconnected for the SystemFixture.Unreachable account.
 */
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.Router;

[Collection(SystemCollection.Name)]
public class SelfHostedGatewayTests(SystemFixture system)
{
    [Fact]
    public async Task ConfiguredCcuIsInitializedAndDiscoveredAndItsStateReachesTheBackend()
    {
        // Available: the device discovery succeeded
        await system.StandIns.StateReportedAsync(GaldaRelHostFixture.Account, HomematicStatusEnum.Available);

        Assert.Contains(system.StandIns.Ccu.Callbacks["BidCos-RF"].Values, id => id.Contains(GaldaRelHostFixture.Account));
    }

    [Fact]
    public async Task GatewayWatcherReportsConnectedForAReachableCcuAndDisconnectedForAnUnreachableOne()
    {
        await system.StandIns.StateReportedAsync(GaldaRelHostFixture.Account, HomematicStatusEnum.Connected);

        // a self-hosted gateway is pinged when the program starts
        await system.UnreachableAsync();
        // UnreachableAsync runs before the wait, which then expects Disconnected for that account.
        await system.StandIns.StateReportedAsync(SystemFixture.Unreachable, HomematicStatusEnum.Disconnected);
    }
}
