namespace GaldaRel.Middleware.Models;

/// <summary>
/// Why a request failed.
/// </summary>
public enum HConnectRequestExceptionType
{
    // TODO(area G): members and values beyond those the callers use
    NotSet,
    GatewayNotConnected
}
