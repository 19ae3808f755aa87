/*
 * Checks how GatewayNetworkConfiguration reads Network:RpcPorts from an in-memory configuration:
 * exactly two distinct ports are required, and the RPC interface addresses can be read before the
 * bindings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.Start;

public class GatewayNetworkConfigurationTests
{
    private static IGatewayNetworkConfiguration Network(string first, string? second)
    {
        var settings = new Dictionary<string, string?>
        {
            ["Network:ExternalAddress"] = "127.0.0.1:9443",
            ["Network:LocalAddress"] = "127.0.0.1:9443",
            ["Network:RpcPorts:0"] = first,
            ["Network:RpcPorts:1"] = second,
        };
        // A null second port drops its key, so the configuration then holds a single RPC port.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings.Where(s => s.Value != null)).Build();

        return GatewayNetworkConfiguration.FromConfigurationSection(new ServiceCollection(), configuration, "Network", Serilog.Core.Logger.None);
    }

    [Theory]
    [InlineData("9001", "9001")]
    [InlineData("9001", null)]
    [InlineData("0", "9002")]
    public void RpcPortsThatAreNotTwoDistinctPortsAreRejected(string first, string? second)
    {
        // ToList enumerates Bindings, which is where invalid ports must throw; the cases are the
        // same port twice, a single port, and port 0.
        var exception = Assert.Throws<InvalidOperationException>(() => Network(first, second).Bindings.ToList());
        Assert.Contains("rpc port", exception.Message);
    }

    [Fact]
    public void RpcInterfaceAddressesReadBeforeTheBindingsAreTheConfiguredOnes()
    {
        var network = Network("9001", "9002");

        Assert.Equal("127.0.0.1:9002", network.BinRpcInterfaceAddress);
        Assert.Equal("127.0.0.1:9001", network.ExposedRpcInterfaceAddress);
    }
}
