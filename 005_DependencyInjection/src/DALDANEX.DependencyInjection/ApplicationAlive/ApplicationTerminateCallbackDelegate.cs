using System;

namespace DALDANEX.DependencyInjection.ApplicationAlive
{
    /// <summary>
    /// Called before the application is terminated because an observed application part stopped reporting alive
    /// </summary>
    public delegate void ApplicationTerminateCallbackDelegate(string message, Exception exception);
}
