using DALDANEX.WebHost.Classes;
using System.Collections.Generic;
using System.Net;
using ILogger = Serilog.ILogger;

namespace GaldaRel;

/// <summary>
/// Network configuration of the gateway (configuration section 'Network'): webhost bindings, external address and rpc interface addresses
/// </summary>
public interface IGatewayNetworkConfiguration
{
    string DockerHost { get; }

    IGatewayNetworkConfiguration WithDockerHost(string dockerHost);

    IGatewayNetworkConfiguration WithBootstrapLogger(ILogger logger);

    IEnumerable<WebHostBinding> Bindings { get; }

    IPAddress ExternalAddress { get; }

    int ExternalAddressPort { get; }

    string ExternalUrl { get; }

    string RpcInterfaceAddress { get; }

    string BinRpcInterfaceAddress { get; }

    string ExposedRpcInterfaceAddress { get; }

    string ExposedBinRpcInterfaceAddress { get; }
}
