namespace GaldaRel.Exceptions;

/// <summary>
/// A request to the CCU failed with an unexpected error.
/// </summary>
public class HomematicUnhandledException : Exception
{
    /// <summary>
    /// Creates the exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The exception that caused it.</param>
    public HomematicUnhandledException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
