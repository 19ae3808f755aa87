namespace GaldaRel.Exceptions;

/// <summary>
/// The CCU did not return the requested values.
/// </summary>
public class HomematicGetValuesException : Exception
{
    /// <summary>
    /// Creates the exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public HomematicGetValuesException(string message) : base(message)
    {
    }
}
