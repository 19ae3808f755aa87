using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Start;

public class GatewayNetworkConfigurationTests
{
    [Theory]
    [InlineData("9001", "9001")]
    [InlineData("9001", null)]
    [InlineData("0", "9002")]
    public void RpcPortsThatAreNotTwoDistinctPortsAreRejected(string first, string? second)
    {
        var settings = new Dictionary<string, string?>
        {
            ["Network:ExternalAddress"] = "127.0.0.1:9443",
            ["Network:LocalAddress"] = "127.0.0.1:9443",
            ["Network:RpcPorts:0"] = first,
            ["Network:RpcPorts:1"] = second,
        };
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings.Where(s => s.Value != null)).Build();

        var network = GatewayNetworkConfiguration.FromConfigurationSection(new ServiceCollection(), configuration, "Network", Serilog.Core.Logger.None);

        var exception = Assert.Throws<InvalidOperationException>(() => network.Bindings.ToList());
        Assert.Contains("rpc port", exception.Message);
    }

    [Fact]
    public void RpcInterfaceAddressesReadBeforeTheBindingsAreTheConfiguredOnes()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Network:ExternalAddress"] = "127.0.0.1:9443",
            ["Network:LocalAddress"] = "127.0.0.1:9443",
            ["Network:RpcPorts:0"] = "9001",
            ["Network:RpcPorts:1"] = "9002",
        }).Build();

        var network = GatewayNetworkConfiguration.FromConfigurationSection(new ServiceCollection(), configuration, "Network", Serilog.Core.Logger.None);

        Assert.Equal("127.0.0.1:9002", network.BinRpcInterfaceAddress);
        Assert.Equal("127.0.0.1:9001", network.ExposedRpcInterfaceAddress);
    }
}
