namespace DALDANEX.WebHost.SetupOptions;

/// <summary>
/// Setup options of the serilog logging
/// </summary>
public class SerilogOptions
{
    /// <summary>
    /// Logs every http request with serilog's request logging
    /// </summary>
    public bool UseRequestLogging { get; set; }
}
