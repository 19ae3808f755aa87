namespace GaldaRel;

/// <summary>
/// The result of a command of the router to the backend.
/// </summary>
public class RouterCommandResponse
{
    /// <summary>
    /// Gets or sets a value indicating whether the command failed.
    /// </summary>
    public bool HasFailure { get; set; }

    /// <summary>
    /// Gets or sets the message describing the failure.
    /// </summary>
    public string FailureMessage { get; set; }
}
