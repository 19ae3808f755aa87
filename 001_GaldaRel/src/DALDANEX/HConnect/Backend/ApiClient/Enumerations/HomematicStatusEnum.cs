namespace DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The state of the CCU of a client, reported to the backend.
/// </summary>
public enum HomematicStatusEnum
{
    // TODO(area F): members and values beyond those the callers use
    Available,
    Connected,
    Connecting,
    Disconnected,
    ConnectionInitializationStarted,
    ConnectionInitializationFailed,
    ConnectionTeardownInProcess,
    UnAuthorized,
    AccessFailed,
    NoDevicesFound,
    DeviceDiscoveryRunning,
    BackendListDevice,
    Success
}
