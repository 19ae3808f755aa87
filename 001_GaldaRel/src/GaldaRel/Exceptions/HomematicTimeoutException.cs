namespace GaldaRel.Exceptions;

/// <summary>
/// A request to the CCU timed out.
/// </summary>
public class HomematicTimeoutException : Exception
{
    /// <summary>
    /// Creates the exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The exception that caused it.</param>
    public HomematicTimeoutException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
