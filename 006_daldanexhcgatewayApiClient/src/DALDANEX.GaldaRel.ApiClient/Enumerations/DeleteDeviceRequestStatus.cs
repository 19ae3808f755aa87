namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

public enum DeleteDeviceRequestStatus
{
     GatewayNotInitialized,
     NoDevices,
     
     /// <summary>
     /// The requested user does not own any HConnect devices.
     /// </summary>
     NoDevicesToDelete,
     
     Success,
     
     /// <summary>
     /// The request is finished but there were device that could not be deleted cause of errors.
     /// </summary>
     PartiallyFailed,
     
     Failed,
     /// <summary>
     /// These aliases share the values above, so ToString may return either name for the same
     /// value.
     /// </summary>
     NoValidDevicesFound = NoDevices,
     NoDevicesSelected = NoDevicesToDelete,
     AllDeleted = Success,
     PartialSuccess = PartiallyFailed,
     /// <summary>
     /// Failed + 1 is 6, the only new value; a member inserted just after Failed would also get 6.
     /// </summary>
     AllAlreadyDeleted = Failed + 1
}
