/*
 * Log settings for requests, split into success and failure, each with a detail level and a
 * logging level. A detail level of Inherit or a logging level of LogLevel.None counts as not
 * configured. The two Apply methods fill only those unset values, either with fixed values or from
 * another configuration.
 */
using DALDANEX.ApiClient.Enumerations;
using Microsoft.Extensions.Logging;

namespace DALDANEX.ApiClient.Classes
{
    public class LogConfiguration
    {
        public RequestLogLevel SuccessRequestLogDetails { get; set; }
        public LogLevel SuccessRequestLogLevel { get; set; } = LogLevel.None;
        public RequestLogLevel FailedRequestLogDetails { get; set; }
        public LogLevel FailedRequestLogLevel { get; set; } = LogLevel.None;

        /// <summary>
        /// Fills unset values with fixed ones: failures get Full details at Error, and successes
        /// get Minimal details at Debug. Because None means unset, a level of None cannot survive
        /// this call.
        /// </summary>
        public void ApplyDefaultsToNotConfiguredProperties()
        {
            if (FailedRequestLogDetails == RequestLogLevel.Inherit)
            {
                FailedRequestLogDetails = RequestLogLevel.Full;
            }

            if (FailedRequestLogLevel == LogLevel.None)
            {
                FailedRequestLogLevel = LogLevel.Error;
            }

            if (SuccessRequestLogDetails == RequestLogLevel.Inherit)
            {
                SuccessRequestLogDetails = RequestLogLevel.Minimal;
            }

            if (SuccessRequestLogLevel == LogLevel.None)
            {
                SuccessRequestLogLevel = LogLevel.Debug;
            }
        }

        /// <summary>
        /// Copies each unset value from defaults, so defaults must not be null whenever a value
        /// needs filling. With DefaultMinimal as the defaults, an unset success level stays None.
        /// </summary>
        public void ApplyDefaultsToNotConfiguredProperties(LogConfiguration defaults)
        {
            if (FailedRequestLogDetails == RequestLogLevel.Inherit)
            {
                FailedRequestLogDetails = defaults.FailedRequestLogDetails;
            }

            if (FailedRequestLogLevel == LogLevel.None)
            {
                FailedRequestLogLevel = defaults.FailedRequestLogLevel;
            }

            if (SuccessRequestLogDetails == RequestLogLevel.Inherit)
            {
                SuccessRequestLogDetails = defaults.SuccessRequestLogDetails;
            }

            if (SuccessRequestLogLevel == LogLevel.None)
            {
                SuccessRequestLogLevel = defaults.SuccessRequestLogLevel;
            }
        }

        /// <summary>
        /// Builds a new instance on each read, so callers can change it without affecting other
        /// callers.
        /// </summary>
        public static LogConfiguration DefaultMinimal => new()
        {
            FailedRequestLogDetails = RequestLogLevel.Minimal,
            FailedRequestLogLevel = LogLevel.Error,
            SuccessRequestLogDetails = RequestLogLevel.None,
            SuccessRequestLogLevel = LogLevel.None
        };
    }
}
