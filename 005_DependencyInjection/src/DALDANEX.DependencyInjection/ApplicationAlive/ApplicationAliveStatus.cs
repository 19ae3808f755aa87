/*
 * Watches registered parts of the application. Each part has an allowed interval, and ReportAlive
 * refreshes its last-alive time. A one-second timer, started by the first registration, checks
 * whether any part has gone longer than its interval without a report. On the first miss it stops
 * the timer, logs a critical message, calls each terminate callback with the message and a
 * TimeoutException, and asks the host to stop. One lock guards all shared state; logging, the
 * callbacks and the stop request run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DALDANEX.DependencyInjection.ApplicationAlive
{
    internal sealed class ApplicationAliveStatus<TApplicationPartsEnum> : IApplicationAliveStatus<TApplicationPartsEnum>, IDisposable
        where TApplicationPartsEnum : Enum
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(1);

        private readonly object _lock = new();
        private readonly IServiceProvider _serviceProvider;
        private readonly Dictionary<TApplicationPartsEnum, (TimeSpan Interval, DateTime LastAlive)> _observedParts = new();
        private readonly List<ApplicationTerminateCallbackDelegate> _terminateCallbacks = new();
        private Timer? _timer;
        private bool _terminated;

        public ApplicationAliveStatus(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void AddTerminateCallback(ApplicationTerminateCallbackDelegate callback)
        {
            lock (_lock)
            {
                _terminateCallbacks.Add(callback);
            }
        }

        public void AddObservedApplicationPart(TApplicationPartsEnum applicationPart, int seconds)
        {
            lock (_lock)
            {
                // Registering a part again replaces its interval and restarts its clock. A new
                // part counts as alive now, so it gets a full interval before its first report.
                // With 0 seconds, the part fails at the next tick.
                _observedParts[applicationPart] = (TimeSpan.FromSeconds(seconds), DateTime.UtcNow);
                // The timer is created only once, on the first registration, and first fires one
                // second later. ReportAlive never starts it.
                _timer ??= new Timer(CheckObservedParts, null, CheckInterval, CheckInterval);
            }
        }

        public void ReportAlive(TApplicationPartsEnum applicationPart)
        {
            lock (_lock)
            {
                // Reports for parts that were never registered are ignored.
                if (_observedParts.TryGetValue(applicationPart, out var observed))
                {
                    _observedParts[applicationPart] = (observed.Interval, DateTime.UtcNow);
                }
            }
        }

        private void CheckObservedParts(object? state)
        {
            string message;
            List<ApplicationTerminateCallbackDelegate> callbacks;

            lock (_lock)
            {
                var now = DateTime.UtcNow;
                // The test is strict "greater than". For example, with a 10 s interval and a last
                // report at 12:00:00, the part fails at the first tick after 12:00:10.
                var failedParts = _observedParts.Where(p => now - p.Value.LastAlive > p.Value.Interval).ToList();
                // _terminated makes termination run once, even if a tick already queued on the
                // thread pool runs after the timer is disposed.
                if (_terminated || failedParts.Count == 0)
                {
                    return;
                }

                _terminated = true;
                _timer?.Dispose();

                message = "Application part(s) stopped reporting alive: " + string.Join(", ", failedParts.Select(p => $"'{p.Key}' (last alive at {p.Value.LastAlive:O}, interval {p.Value.Interval.TotalSeconds}s)"));
                // The callbacks are copied under the lock, so other threads calling into this
                // instance aren't blocked while the callbacks run.
                callbacks = _terminateCallbacks.ToList();
            }

            // The logger and the host lifetime are looked up only when terminating. If either is
            // not registered, that step is skipped.
            var logger = _serviceProvider.GetService<ILoggerFactory>()?.CreateLogger(GetType());
            logger?.LogCritical("{Message}. The application is going to be terminated", message);

            var exception = new TimeoutException(message);
            foreach (var callback in callbacks)
            {
                // A throwing callback is logged, and the remaining callbacks and the stop request
                // still run.
                try
                {
                    callback(message, exception);
                }
                catch (Exception callbackException)
                {
                    logger?.LogError(callbackException, "Application terminate callback failed");
                }
            }

            _serviceProvider.GetService<IHostApplicationLifetime>()?.StopApplication();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Dispose stops only the timer; registered parts and callbacks stay in place.
                _timer?.Dispose();
            }
        }
    }
}
