/*
 * Maps channel directions to their serialized strings through EnumMember; Invalid is member zero
 * and so the default.
 */
using System.Runtime.Serialization;

namespace GaldaRel.Homematic.Enums;

public enum DeviceChannelDirectionEnum
{
    [EnumMember(Value = "INVALID")]
    Invalid,
    [EnumMember(Value = "UNKNOWN")]
    Unknown,
    [EnumMember(Value = "SENDER")]
    Sender,
    [EnumMember(Value = "RECEIVER")]
    Receiver,
}
