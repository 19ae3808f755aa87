/*
 * Lists datapoint value types with fixed, non-contiguous integer codes; Invalid is -1.
 */
namespace GaldaRel.Homematic.Enums;

public enum DeviceChannelDatapointValueTypeEnum
{
    Invalid = -1,
    Boolean = 2,
    Float = 4,
    Integer = 16,
    String = 20,
}
