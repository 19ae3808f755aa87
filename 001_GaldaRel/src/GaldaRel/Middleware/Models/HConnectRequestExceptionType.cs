namespace GaldaRel.Middleware.Models;

/// <summary>
/// Why a request failed.
/// </summary>
public enum HConnectRequestExceptionType
{
    /// <summary>
    /// No reason given.
    /// </summary>
    NotSet,

    /// <summary>
    /// The gateway (CCU) of the user is not connected.
    /// </summary>
    GatewayNotConnected
}
