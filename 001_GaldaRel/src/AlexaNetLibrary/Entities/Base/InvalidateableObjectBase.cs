namespace AlexaNetLibrary.Entities.Base;

/// <summary>
/// Base of an entity that can be marked invalid, e.g. when a value read from the CCU cannot be converted.
/// </summary>
public abstract class InvalidateableObjectBase
{
    /// <summary>
    /// Gets or sets a value indicating whether the object is invalid.
    /// </summary>
    public bool InvalidObject { get; set; }

    /// <summary>
    /// Gets or sets the reason why the object is invalid (<c>null</c> while it is valid).
    /// </summary>
    public string InvalidObjectReason { get; set; }

    /// <summary>
    /// Marks the object as invalid and appends the given reason to <see cref="InvalidObjectReason"/>.
    /// </summary>
    /// <param name="reason">The reason.</param>
    public void Invalidate(string reason)
    {
        InvalidObject = true;
        InvalidObjectReason = string.IsNullOrEmpty(InvalidObjectReason) ? reason : $"{InvalidObjectReason}; {reason}";
    }
}
