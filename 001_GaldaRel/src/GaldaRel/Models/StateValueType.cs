namespace GaldaRel.Models;

/// <summary>
/// The type of a datapoint value read from the CCU.
/// </summary>
public enum StateValueType
{
    String,
    Boolean,
    Double,
    Integer,
    DateTime
}
