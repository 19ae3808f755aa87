/*
 * Holds the outcome of running one described process. Both factories copy Process,
 * ProcessDescription and CorrelationInformation from the descriptor and set success and exit code.
 * The With methods then add result text, failure details and console output to the same instance
 * and return it for chaining. Setters are private, so only these members change a result.
 */
using DALDANEX.SecureShell.Models;
using System;
using System.Collections.Generic;

namespace DALDANEX.SecureShell.Classes
{
    public class ExecuteProcessResult
    {
        public string Process { get; private set; }
        public string ProcessDescription { get; private set; }
        public string CorrelationInformation { get; private set; }
        public bool Success { get; private set; }
        public int ExitCode { get; private set; }
        public string Result { get; private set; }
        public string Error { get; private set; }
        public string ProcessOutputConsole { get; private set; }
        public string ProcessErrorConsole { get; private set; }

        /// <summary>
        /// Private, so every instance comes from one of the two factories and carries the
        /// descriptor's identifying fields.
        /// </summary>
        private ExecuteProcessResult(ExecuteProcessDescriptor descriptor)
        {
            Process = descriptor.Process;
            ProcessDescription = descriptor.ProcessDescription;
            CorrelationInformation = descriptor.CorrelationInformation;
        }

        // A missing exit code (the remote command reported none) counts as failure with exit code -1
        public static ExecuteProcessResult FromExitCode(ExecuteProcessDescriptor descriptor, int? exitCode) =>
            new(descriptor)
            {
                Success = exitCode == 0,
                ExitCode = exitCode ?? -1
            };

        /// <summary>
        /// Covers a process that could not be run at all; the given correlation information
        /// replaces the value copied from the descriptor.
        /// </summary>
        public static ExecuteProcessResult FromInvokeFailure(ExecuteProcessDescriptor descriptor, string message, string correlationInformation) =>
            new(descriptor)
            {
                Success = false,
                ExitCode = -1,
                Error = message,
                CorrelationInformation = correlationInformation
            };

        public ExecuteProcessResult WithResult(string result)
        {
            Result = result;
            return this;
        }

        /// <summary>
        /// Does not touch Success, so a result from FromExitCode with exit code 0 stays successful
        /// even after this adds an error.
        /// </summary>
        public ExecuteProcessResult WithFailure(string error, string correlationInformation)
        {
            Error = error;
            CorrelationInformation = correlationInformation;
            return this;
        }

        public ExecuteProcessResult WithOutput(string output)
        {
            ProcessOutputConsole = output;
            return this;
        }

        /// <summary>
        /// Lines are joined with the platform newline, e.g. ["a","b"] gives "a\nb" on Linux; an
        /// empty sequence gives an empty string.
        /// </summary>
        public ExecuteProcessResult WithOutput(IEnumerable<string> output) => WithOutput(string.Join(Environment.NewLine, output));

        public ExecuteProcessResult WithError(IEnumerable<string> error)
        {
            ProcessErrorConsole = string.Join(Environment.NewLine, error);
            return this;
        }
    }
}
