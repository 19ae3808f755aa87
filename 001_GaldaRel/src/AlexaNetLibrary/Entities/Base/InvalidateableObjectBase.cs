namespace AlexaNetLibrary.Entities.Base;

/// <summary>
/// Base of an entity that can be marked invalid.
/// </summary>
public abstract class InvalidateableObjectBase
{
    // TODO(area C): members and implementation (see the callers)
}
