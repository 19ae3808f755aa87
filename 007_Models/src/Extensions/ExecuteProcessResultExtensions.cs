/*
 * Writes one log entry per result: information with the output on success, or an error with
 * correlation, error text and both console outputs on failure.
 */
using DALDANEX.SecureShell.Classes;
using Microsoft.Extensions.Logging;

namespace DALDANEX.SecureShell.Extensions
{
    public static class ExecuteProcessResultExtensions
    {
        public static void LogResult(this ExecuteProcessResult result, ILogger logger)
        {
            // Success alone decides the level, so a successful result that carries error text is
            // still logged as information.
            if (result.Success)
            {
                logger.LogInformation("Process '{Process}' ({ProcessDescription}) finished with exit code {ExitCode}. Output: '{Output}'",
                                      result.Process, result.ProcessDescription, result.ExitCode, result.ProcessOutputConsole);
                return;
            }

            logger.LogError("Process '{Process}' ({ProcessDescription}) failed with exit code {ExitCode}. Correlation: {CorrelationInformation} / Error: '{Error}' / Output: '{Output}' / Error output: '{ErrorOutput}'",
                            result.Process, result.ProcessDescription, result.ExitCode, result.CorrelationInformation, result.Error, result.ProcessOutputConsole, result.ProcessErrorConsole);
        }
    }
}
