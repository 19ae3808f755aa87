/*
 * Carries an HConnectRequestExceptionType classification with its message; HConnectScope throws it
 * with GatewayNotConnected when a user's gateway cannot be resolved.
 */
using System;

namespace GaldaRel.Middleware.Models
{
    public class HConnectRequestException : Exception
    {
        public HConnectRequestExceptionType ExceptionType { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Leaves ErrorMessage null and Message at the base default.
        /// </summary>
        public HConnectRequestException()
        {
            ExceptionType = HConnectRequestExceptionType.NotSet;
        }

        public HConnectRequestException(HConnectRequestExceptionType exceptionType, string message) : base(message)
        {
            ExceptionType = exceptionType;
            ErrorMessage = message;
        }

        /// <summary>
        /// Keeps the causing exception as InnerException alongside the classification.
        /// </summary>
        public HConnectRequestException(HConnectRequestExceptionType exceptionType, string message, Exception inner) : base(message, inner)
        {
            ExceptionType = exceptionType;
            ErrorMessage = message;
        }
    }
}
