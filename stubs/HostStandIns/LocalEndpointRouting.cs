// Stand-ins for the outside hosts of the GaldaRel gateway: routing of a request by the local endpoint it arrived on,
// so that several stand-ins can serve the same paths on their own loopback ports.

using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Matching;

namespace HostStandIns;

/// <summary>
/// Binds routes to the local endpoint (address and port) a request arrived on.
/// </summary>
public static class LocalEndpointRouting
{
    /// <summary>
    /// Lets the routes match only requests that arrived on the given local endpoint.
    /// </summary>
    public static TBuilder RequireLocalEndpoint<TBuilder>(this TBuilder builder, IPEndPoint endpoint)
        where TBuilder : IEndpointConventionBuilder
        => builder.WithMetadata(new LocalEndpointMetadata(endpoint));

    /// <summary>
    /// The local endpoint a route belongs to.
    /// </summary>
    internal sealed record LocalEndpointMetadata(IPEndPoint Endpoint);

    /// <summary>
    /// Drops the candidate routes that belong to another local endpoint than the one the request arrived on.
    /// </summary>
    internal sealed class MatcherPolicy : Microsoft.AspNetCore.Routing.MatcherPolicy, IEndpointSelectorPolicy
    {
        public override int Order => 0;

        public bool AppliesToEndpoints(IReadOnlyList<Endpoint> endpoints)
            => endpoints.Any(e => e.Metadata.GetMetadata<LocalEndpointMetadata>() != null);

        public Task ApplyAsync(HttpContext httpContext, CandidateSet candidates)
        {
            var localAddress = httpContext.Connection.LocalIpAddress;
            if (localAddress is { IsIPv4MappedToIPv6: true })
            {
                localAddress = localAddress.MapToIPv4();
            }

            for (var i = 0; i < candidates.Count; i++)
            {
                var metadata = candidates[i].Endpoint?.Metadata.GetMetadata<LocalEndpointMetadata>();
                if (metadata != null
                    && (metadata.Endpoint.Port != httpContext.Connection.LocalPort || !metadata.Endpoint.Address.Equals(localAddress)))
                {
                    candidates.SetValidity(i, false);
                }
            }

            return Task.CompletedTask;
        }
    }
}
