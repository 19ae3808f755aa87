/*
 * Maps channel transmission modes to serialized strings through EnumMember; Invalid is the zero
 * default.
 */
using System.Runtime.Serialization;

namespace GaldaRel.Homematic.Enums;

public enum DeviceChannelTransmissionModeEnum
{
    [EnumMember(Value = "INVALID")]
    Invalid,
    [EnumMember(Value = "DEFAULT")]
    Default,
    [EnumMember(Value = "AES")]
    Aes,
}
