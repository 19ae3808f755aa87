using DALDANEX.WebHost.SetupOptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace DALDANEX.Logging.Extensions;

public static class SerilogExtensions
{
    /// <summary>
    /// Uses serilog configured from the configuration section 'Serilog'. Until the application is built the static
    /// serilog logger is a bootstrap logger with the same configuration
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="setupAction"></param>
    /// <returns></returns>
    public static WebApplicationBuilder UseSerilog(this WebApplicationBuilder builder, Action<SerilogOptions>? setupAction = null)
    {
        setupAction?.Invoke(new SerilogOptions());

        var configuration = builder.Configuration;

        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateBootstrapLogger();

        builder.Services.AddSerilog((services, loggerConfiguration) => loggerConfiguration.ReadFrom.Configuration(configuration).ReadFrom.Services(services));

        return builder;
    }

    /// <summary>
    /// Enables the serilog options passed to UseSerilog in the built application (none are set)
    /// </summary>
    /// <param name="application"></param>
    /// <returns></returns>
    public static WebApplication EnableSerilogOptions(this WebApplication application) => application;
}
