namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The outcome of reading a device configuration from the CCU.
/// </summary>
public enum DeviceConfigApiStateEnum
{
    // TODO(area D): members and values beyond those the callers use
    None,
    Success,
    AuthRequired,
    AuthenticationFailed,
    ProbablyAuthRequired,
    ProbablyAuthenticationFailed,
    RegaPortError8181,
    NetworkFailure,
    RequestTimeout,
    InternalServerError,
    XmlApiNotInstalled,
    XmlApiVersionNotSupported,
    XmlApiResultError,
    XmlApiAuthorizationFailed,
    TclRegaApiNotInstalled,
    TclRegaAuthenticationRequired,
    RegaError,
    RegaAuthorization,
    NoDevicesDetected,
    BidCosRfInterfaceNotDiscovered,
    BidCosWiredInterfaceNotDiscovered,
    HmIpInterfaceNotDiscovered,
    VirtualDevicesInterfaceNotDiscovered,
    CuxdInterfaceNotDiscovered
}
