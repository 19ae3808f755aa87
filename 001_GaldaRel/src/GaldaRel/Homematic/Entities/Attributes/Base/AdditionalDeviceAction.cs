/*
 * Pairs an IseId with the string value to apply to it.
 */
using GaldaRel.Enums;

namespace GaldaRel.Homematic.Entities.Attributes.Base;

public class AdditionalDeviceAction
{
    public int IseId { get; set; }
    public string IseValue { get; set; }
}
