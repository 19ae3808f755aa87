using DALDANEX.WebHost.Classes;
using System.Collections.Generic;

namespace GaldaRel;

/// <summary>
/// Network configuration of the gateway (configuration section 'Network'): webhost bindings and rpc interface addresses
/// </summary>
public interface IGatewayNetworkConfiguration
{
    IGatewayNetworkConfiguration WithDockerHost(string dockerHost);

    IEnumerable<WebHostBinding> Bindings { get; }

    string RpcInterfaceAddress { get; }

    string BinRpcInterfaceAddress { get; }

    string ExposedRpcInterfaceAddress { get; }

    string ExposedBinRpcInterfaceAddress { get; }
}
