namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Runtime environment of the webhost
/// </summary>
public static class RuntimeEnvironment
{
    /// <summary>
    /// The full name of the runtime configuration file, if added
    /// </summary>
    public static string? RuntimeConfigurationFile { get; private set; }

    /// <summary>
    /// Sets the runtime configuration file
    /// </summary>
    /// <param name="fullname">The full name of the file</param>
    public static void WithRuntimeConfigurationFile(string fullname)
    {
        RuntimeConfigurationFile = fullname;
    }
}
