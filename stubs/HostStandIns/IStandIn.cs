// Stand-ins for the outside hosts of the GaldaRel gateway: what every stand-in provides to the host program.

using System.Net;
using Microsoft.AspNetCore.Builder;

namespace HostStandIns;

/// <summary>
/// A stand-in for one outside host. It owns its loopback endpoints; requests are routed to it by their local endpoint.
/// </summary>
public interface IStandIn
{
    /// <summary>
    /// The loopback endpoints (address and port) the stand-in listens on.
    /// </summary>
    IEnumerable<IPEndPoint> Endpoints { get; }

    /// <summary>
    /// Maps the routes of the stand-in; each route is bound to one of its endpoints with <see cref="LocalEndpointRouting.RequireLocalEndpoint{TBuilder}"/>.
    /// </summary>
    void Map(WebApplication app);
}
