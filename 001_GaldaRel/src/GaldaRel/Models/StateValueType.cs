namespace GaldaRel.Models;

/// <summary>
/// The type of a datapoint value read from the CCU.
/// </summary>
public enum StateValueType
{
    // TODO(area C): members and values beyond those the callers use
    String,
    Boolean,
    Double,
    Integer,
    DateTime
}
