using System;

namespace DALDANEX.DependencyInjection.ApplicationAlive
{
    /// <summary>
    /// Watchdog for application parts: a part that does not report alive within its interval terminates the application
    /// </summary>
    /// <typeparam name="TApplicationPartsEnum">The enumeration of the observable application parts</typeparam>
    public interface IApplicationAliveStatus<TApplicationPartsEnum> where TApplicationPartsEnum : Enum
    {
        /// <summary>
        /// Adds a callback which is called before the application is terminated
        /// </summary>
        void AddTerminateCallback(ApplicationTerminateCallbackDelegate callback);

        /// <summary>
        /// Observes the application part from now on. It has to report alive at least every given seconds
        /// </summary>
        void AddObservedApplicationPart(TApplicationPartsEnum applicationPart, int seconds);

        /// <summary>
        /// Reports the application part as alive
        /// </summary>
        void ReportAlive(TApplicationPartsEnum applicationPart);
    }
}
