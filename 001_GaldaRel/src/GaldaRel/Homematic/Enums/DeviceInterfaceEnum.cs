/*
 * Maps device interfaces to their serialized names through EnumMember. The strings keep mixed case
 * and hyphens, such as BidCos-RF, so matching must use them exactly.
 */
using System.Runtime.Serialization;

namespace GaldaRel.Homematic.Enums;

public enum DeviceInterfaceEnum
{
    [EnumMember(Value = "INVALID")]
    Invalid,
    [EnumMember(Value = "CUxD")]
    CuxD,
    [EnumMember(Value = "BidCos-RF")]
    BidCosRf,
    [EnumMember(Value = "HmIP-RF")]
    HmIpRf,
    [EnumMember(Value = "VirtualDevices")]
    VirtualDevices,
    [EnumMember(Value = "HueVirtualDevices")]
    HueVirtualDevices,
}
