using DALDANEX.WebHost.Interfaces;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Base class of a service notified by the webhost about the application lifetime
/// </summary>
public abstract class ApplicationLifetimeServiceBase : IApplicationLifetimeService
{
    protected IServiceProvider ServiceProvider { get; }

    protected ApplicationLifetimeServiceBase(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Called when the application has started
    /// </summary>
    public virtual void OnStarted()
    {
    }
}
