namespace GaldaRel.XmlRpc;

/// <summary>
/// The RPC interfaces of a CCU.
/// </summary>
public enum BidCosInterface
{
    // TODO(area E): members and values beyond those the callers use
    Unknown,
    BidCosRf,
    BidCosWired,
    HmIp,
    HmIpRf,
    IpBidCosRf,
    Hvl,
    VirtualDevices,
    CuxD
}
