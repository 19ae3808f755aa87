namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

public enum DeleteDeviceStatus
{
    Inventory,
    NotProcessed,
    FailedToSend,
    Deleted
}
