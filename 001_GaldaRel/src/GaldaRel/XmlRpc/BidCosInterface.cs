using GaldaRel.XmlRpc.Manager;

namespace GaldaRel.XmlRpc;

/// <summary>
/// The RPC interfaces of a CCU. Each interface (except <see cref="Unknown"/>) names the prefix and pattern
/// of the interface id the gateway registers with <c>init</c> at the CCU ({host} and {user} are replaced).
/// </summary>
public enum BidCosInterface
{
    Unknown,

    [RpcInterfaceConfig("HConnect-BidCos-RF-", "{user}@{host}")]
    BidCosRf,

    [RpcInterfaceConfig("HConnect-BidCos-Wired-", "{user}@{host}")]
    BidCosWired,

    [RpcInterfaceConfig("HConnect-HmIP-RF-", "{user}@{host}")]
    HmIp,

    [RpcInterfaceConfig("HConnect-HVL-", "{user}@{host}")]
    Hvl,

    [RpcInterfaceConfig("HConnect-VirtualDevices-", "{user}@{host}")]
    VirtualDevices,

    [RpcInterfaceConfig("HConnect-CUxD-", "{user}@{host}")]
    CuxD
}
