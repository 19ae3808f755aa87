using DALDANEX.DependencyInjection.Interfaces;

namespace DALDANEX.WebHost.Interfaces;

/// <summary>
/// A service notified by the webhost about the application lifetime. Auto registered implementations are registered with this interface
/// </summary>
public interface IApplicationLifetimeService : IAutoRegistration
{
    /// <summary>
    /// Called when the application has started
    /// </summary>
    void OnStarted();
}
