using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Features activated when the webhost application was built
/// </summary>
public static class WebHostActivatedFeatures
{
    /// <summary>
    /// The logger of the application
    /// </summary>
    public static ILogger ApplicationLogger { get; set; } = NullLogger.Instance;

    /// <summary>
    /// The logger factory of the application
    /// </summary>
    public static ILoggerFactory ApplicationLoggerFactory { get; set; } = NullLoggerFactory.Instance;
}
