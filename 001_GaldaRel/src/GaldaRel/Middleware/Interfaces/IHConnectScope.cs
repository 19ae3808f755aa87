using GaldaRel.Homematic.Api;
using GaldaRel.HttpFilter;

#nullable enable

namespace GaldaRel.Middleware.Interfaces;

/// <summary>
/// The user and gateway of the current request.
/// </summary>
public interface IHConnectScope
{
    /// <summary>
    /// The user (account) the request is made for.
    /// </summary>
    string? Username { get; set; }

    /// <summary>
    /// Whether the request carries a user context.
    /// </summary>
    bool HasUserScope { get; set; }

    /// <summary>
    /// The gateway of the user; throws a <see cref="Models.HConnectRequestException"/> when it is not connected.
    /// </summary>
    ICcuGateway Gateway { get; }

    /// <summary>
    /// The gateway of the user or null, without throwing.
    /// </summary>
    ICcuGateway? GatewayCheckOnly { get; }

    /// <summary>
    /// Sets how the gateway of the request is resolved.
    /// </summary>
    IHConnectScope WithGatewayMode(RequestGatewayMode mode);

    /// <summary>
    /// Resolves the gateway of the user now, unless the mode defers it.
    /// </summary>
    void InitializeGatewayValue();
}
