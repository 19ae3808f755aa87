/*
 * Result types for initializing the RPC interfaces: one overall outcome plus a status entry for
 * each interface.
 */
using GaldaRel.XmlRpc;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GaldaRel.Homematic.Api;

public class RpcInterfaceInitialization
{
    public bool Success { get; init; }
    public bool UnAuthorized { get; init; }
    public ICollection<RpcInterfaceInitStatus> InterfaceStatus { get; init; }
}

public class RpcInterfaceInitStatus
{
    public bool Initialized { get; init; }
    public bool Unauthorized { get; init; }
    /// <summary>
    /// Unlike the init-only flags beside it, Unavailable can still be changed after construction.
    /// </summary>
    public bool Unavailable { get; set; }
    public BidCosInterface Interface { get; init; }
}
