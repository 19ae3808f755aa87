/*
 * Per-device deletion states; NoError, Pending, Failed and Complete are aliases sharing the first
 * four values.
 */
namespace DALDANEX.GaldaRel.ApiClient.Enumerations;

public enum DeleteDeviceStatus
{
    Inventory,
    NotProcessed,
    FailedToSend,
    Deleted,
    NoError = Inventory,
    Pending = NotProcessed,
    Failed = FailedToSend,
    Complete = Deleted
}
