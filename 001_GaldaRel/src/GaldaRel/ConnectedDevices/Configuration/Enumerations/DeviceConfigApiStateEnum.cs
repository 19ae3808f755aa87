/*
 * Lists the outcomes of reading a device configuration from the CCU, each tagged with the
 * HomematicStatusEnum that is reported to the backend for it.
 */
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.ConnectedDevices.Extensions;

namespace GaldaRel.ConnectedDevices.Configuration.Enumerations;

/// <summary>
/// The outcome of reading a device configuration from the CCU; each state maps to the <see cref="HomematicStatusEnum"/>
/// reported for the client (<see cref="HomematicStatusExtensions.ToHConnectStatus"/>).
/// </summary>
public enum DeviceConfigApiStateEnum
{
    /// <summary>
    /// None is reported as AccessFailed, not as Success.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] None,
    /// <summary>
    /// Only this member maps to HomematicStatusEnum.Success.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.Success)] Success,
    /// <summary>
    /// Every authentication and authorization outcome in this enum, including the probable ones,
    /// maps to UnAuthorized.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] AuthRequired,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] AuthenticationFailed,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] ProbablyAuthRequired,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] ProbablyAuthenticationFailed,
    /// <summary>
    /// Port, network, timeout, server and API errors all map to AccessFailed, so the backend cannot
    /// tell them apart by the status alone.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] RegaPortError8181,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] NetworkFailure,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] RequestTimeout,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] InternalServerError,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] XmlApiNotInstalled,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] XmlApiVersionNotSupported,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] XmlApiResultError,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] XmlApiAuthorizationFailed,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] TclRegaApiNotInstalled,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] TclRegaAuthenticationRequired,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] RegaError,
    [MapsToHomematicStatus(HomematicStatusEnum.UnAuthorized)] RegaAuthorization,
    /// <summary>
    /// An empty device list is the only outcome reported as NoDevicesFound.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.NoDevicesFound)] NoDevicesDetected,
    /// <summary>
    /// A missing interface is reported as AccessFailed rather than NoDevicesFound.
    /// </summary>
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] BidCosRfInterfaceNotDiscovered,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] BidCosWiredInterfaceNotDiscovered,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] HmIpInterfaceNotDiscovered,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] VirtualDevicesInterfaceNotDiscovered,
    [MapsToHomematicStatus(HomematicStatusEnum.AccessFailed)] CuxdInterfaceNotDiscovered
}
