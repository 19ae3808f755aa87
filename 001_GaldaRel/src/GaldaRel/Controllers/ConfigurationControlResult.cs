namespace GaldaRel.Controllers;

/// <summary>
/// A wrapper of a result value of a configuration control command.
/// </summary>
public class ConfigurationControlResult<T>
{
    /// <summary>
    /// The wrapped result value.
    /// </summary>
    public T Value { get; }

    /// <summary>
    /// No check is made: Value may be null or T's default.
    /// </summary>
    public ConfigurationControlResult(T value)
    {
        Value = value;
    }
}
