namespace DALDANEX.HConnect.Backend.ApiClient.Enumerations;

/// <summary>
/// The state of the CCU of a client, reported to the backend.
/// </summary>
public enum HomematicStatusEnum
{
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
