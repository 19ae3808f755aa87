using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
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

        // The program's callback registration for the BidCos-RF interface must carry an id that
        // contains the account.
        Assert.Contains(system.StandIns.Ccu.Callbacks["BidCos-RF"].Values, id => id.Contains(GaldaRelHostFixture.Account));
    }

    [Fact]
    public async Task GatewayWatcherReportsConnectedForAReachableCcuAndDisconnectedForAnUnreachableOne()
    {
        await system.StandIns.StateReportedAsync(GaldaRelHostFixture.Account, HomematicStatusEnum.Connected);

        // a self-hosted gateway is pinged when the program starts
        await system.UnreachableAsync();
        await system.StandIns.StateReportedAsync(SystemFixture.Unreachable, HomematicStatusEnum.Disconnected);
    }

    [Fact]
    public void StoppedRouterReleasesItsBinRpcPortAndStartsAgain()
    {
        // The free loopback port is used as RpcPorts:1, the BIN-RPC port, so the second Start can
        // only succeed if Stop released that port.
        var configuration = GatewayServicesFixture.Configuration(new() { ["Network:RpcPorts:1"] = $"{GaldaRelHostFixture.FreeLoopbackPort()}" });
        using var services = GatewayServicesFixture.BuildServices(configuration);
        var router = services.GetRequiredService<IHConnectRouter>();
        router.SetupSelfHostedRouter();
        Assert.True(router.SetupWebserviceAsSelfHostedRouter(GatewayServicesFixture.Username, "secret", configuration["ApiClients:BackendApiClient:BaseUrl"]!, "", "SelfHosted", "127.0.0.2", "1.0", ""));

        Assert.True(router.Start());
        router.Stop();
        Assert.True(router.Start());
        router.Stop();
    }
}
