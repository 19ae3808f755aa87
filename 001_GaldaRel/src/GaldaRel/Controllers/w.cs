namespace GaldaRel.Controllers;

/// <summary>
/// A wrapper of a result value of a configuration control command.
/// </summary>
public class w<T>
{
    /// <summary>
    /// The wrapped result value.
    /// </summary>
    public T Value { get; }

    public w(T value)
    {
        Value = value;
    }
}
