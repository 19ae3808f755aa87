namespace GaldaRel.Exceptions;

/// <summary>
/// A request to the CCU failed.
/// </summary>
public class HomematicRequestException : Exception
{
    /// <summary>
    /// Creates the exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The exception that caused it.</param>
    public HomematicRequestException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
