using DALDANEX.WebHost.Interfaces;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Configures the request pipeline of the built application and runs it
/// </summary>
public class WebAppConfigurator
{
    private DaldanexWebHostBuilder Builder { get; }

    private ILogger Logger { get; }

    private WebApplication WebApplication { get; }

    public WebAppConfigurator(DaldanexWebHostBuilder builder, WebApplication webApplication, ILogger logger)
    {
        Builder = builder;
        WebApplication = webApplication;
        Logger = logger;
    }

    /// <summary>
    /// Adds routing, authentication and authorization (when configured) and the routed middlewares,
    /// then maps the conventional controller route and the attribute routed controllers
    /// </summary>
    /// <returns></returns>
    public WebAppConfigurator MapControllers()
    {
        WebApplication.UseRouting();

        if (WebApplication.Services.GetService<IAuthenticationSchemeProvider>() != null)
        {
            WebApplication.UseAuthentication();
        }

        if (WebApplication.Services.GetService<IAuthorizationPolicyProvider>() != null)
        {
            WebApplication.UseAuthorization();
        }

        Builder.IncludeRoutedMiddlewares();

        WebApplication.MapControllerRoute("default", "{controller}/{action}");
        WebApplication.MapControllers();

        return this;
    }

    /// <summary>
    /// Runs the application until it is stopped
    /// </summary>
    /// <returns></returns>
    public Task RunAsync()
    {
        NotifyApplicationLifetimeServices();

        return WebApplication.RunAsync();
    }

    /// <summary>
    /// Calls the registered application lifetime services when the application has started
    /// </summary>
    private void NotifyApplicationLifetimeServices()
    {
        WebApplication.Lifetime.ApplicationStarted.Register(() =>
        {
            foreach (var service in WebApplication.Services.GetServices<IApplicationLifetimeService>())
            {
                Logger.LogDebug("Application started, notifying '{Service}'", service.GetType().Name);
                service.OnStarted();
            }
        });
    }
}
