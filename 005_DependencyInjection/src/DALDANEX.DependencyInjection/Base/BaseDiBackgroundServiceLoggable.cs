/*
 * Base class for hosted background services. It takes a logger from the service provider, logs
 * start and stop, and runs the subclass's ServiceImplementation inside a guard. The host calls
 * ExecuteAsync, which hands off to SafeServiceImplementationCall. That method returns quietly on
 * TaskCanceledException and logs any other exception, so no exception from the work reaches the
 * host. TerminateApplication lets a subclass shut the whole host down after a delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DALDANEX.DependencyInjection.Base
{
    public abstract class BaseDiBackgroundServiceLoggable : BackgroundService
    {
        protected abstract string BackgroundServiceName { get; }
        protected IServiceProvider ServiceProvider { get; }
        protected ILogger Logger { get; }

        /// <summary>
        /// Any exception from the delay is swallowed, such as a cancelled ctk or an out-of-range
        /// timespan, and StopApplication is then called at once. So a cancelled token speeds the
        /// shutdown up rather than skipping it.
        /// </summary>
        protected async Task TerminateApplication(TimeSpan timespan, CancellationToken ctk)
        {
            Logger.LogWarning("Background service '{Service}' is going to stop the application", BackgroundServiceName);
            try
            {
                await Task.Delay(timespan, ctk);
            }
            catch (Exception)
            {
            }
            // StopApplication only requests shutdown, so the log line below can run before the
            // host has actually stopped.
            ServiceProvider.GetRequiredService<IHostApplicationLifetime>().StopApplication();
            Logger.LogWarning("Background service '{Service}' has stopped the application", BackgroundServiceName);
        }
        
        protected override async Task ExecuteAsync(CancellationToken ctk)
        {
            Logger.LogDebug("Hosted service '{ServiceName}' has been started", BackgroundServiceName);
            await SafeServiceImplementationCall(ctk);
        }

        // stop the service if the application stops
        public override async Task StopAsync(CancellationToken ctk)
        {
            Logger.LogDebug("Background service '{ServiceName}' was requested to stop", BackgroundServiceName);
            await base.StopAsync(ctk);
            Logger.LogDebug("Background service '{ServiceName}' has been successfully stopped", BackgroundServiceName);
        }

        /// <summary>
        /// This runs once per ExecuteAsync. A long-running service must loop and watch ctk itself,
        /// because returning ends this background service's work.
        /// </summary>
        protected abstract Task ServiceImplementation(CancellationToken ctk);

        private async Task SafeServiceImplementationCall(CancellationToken ctk)
        {
            try
            {
                await ServiceImplementation(ctk);
            }
            catch (TaskCanceledException)
            {
                // Only TaskCanceledException is treated as a normal stop. A plain
                // OperationCanceledException, as thrown by ThrowIfCancellationRequested, falls
                // through to the general catch and is logged as an error.
                return;
            }
            catch (Exception exception)
            {
                // The exception is logged, not rethrown, so ExecuteAsync completes normally and
                // the host keeps running without this service.
                Logger.LogError(exception, "Hosted service '{ServiceName}' implementation method failed with an exception. Implementation method should handle situations like this, otherwise the backgroundservice will terminate like now on exceptions", BackgroundServiceName);
            }
        }
        
        protected BaseDiBackgroundServiceLoggable(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            // GetType() gives the concrete subclass, so the logger category is the derived
            // service's name, not this base class.
            Logger = ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(this.GetType());
        }
    }
}
