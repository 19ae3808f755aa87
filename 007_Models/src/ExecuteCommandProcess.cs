/*
 * Runs a command as a local process and collects its exit code and its standard output and error,
 * with trailing line breaks removed. The caller chooses the command, optionally adds a description
 * and extra arguments, then calls ExecuteAsync. ExitCode, FailureMessage, GetOutput and GetErrors
 * then report on that run.
 */
using DALDANEX.SecureShell.Interfaces;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DALDANEX.SecureShell
{
    // Runs a command as local process. The command may carry leading arguments ("/bin/sh -c"),
    // the arguments are passed one by one, without a shell in between.
    internal class ExecuteCommandProcess : IExecuteCommandProcess
    {
        private string Command { get; set; }
        private string ProcessDescription { get; set; }
        /// <summary>
        /// Starts empty, so ExecuteAsync can append it even when WithArguments is never called.
        /// </summary>
        private object[] Arguments { get; set; } = Array.Empty<object>();
        private string Output { get; set; } = string.Empty;
        private string Errors { get; set; } = string.Empty;

        public int ExitCode { get; private set; }
        public string FailureMessage { get; private set; }

        // Every command gets its own instance, so one registered instance can serve parallel processes
        public IExecuteCommandProcess ForCommand(string command) => new ExecuteCommandProcess { Command = command };

        public IExecuteCommandProcess WithProcessDescription(string processDescription)
        {
            ProcessDescription = processDescription;
            return this;
        }

        public IExecuteCommandProcess WithArguments(params object[] arguments)
        {
            Arguments = arguments ?? Array.Empty<object>();
            return this;
        }

        public async Task<bool> ExecuteAsync()
        {
            // The first blank-separated word is the executable and the rest are leading arguments.
            // The command must contain at least one non-blank word, or indexing the first part
            // throws.
            var commandParts = Command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var startInfo = new ProcessStartInfo(commandParts[0])
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Each extra argument is formatted by interpolation, so null becomes an empty string.
            // For example, command "/bin/sh -c" with argument "ls -l" starts /bin/sh with the two
            // arguments "-c" and "ls -l".
            foreach (var argument in commandParts.Skip(1).Concat(Arguments.Select(a => $"{a}")))
            {
                startInfo.ArgumentList.Add(argument);
            }

            using var process = Process.Start(startInfo) ?? throw new InvalidOperationException($"Process '{ProcessDescription}' could not be started with command '{Command}'");
            // Both pipes are read while the process runs, so a process that fills one pipe is not
            // blocked waiting for it to be drained.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            // Only trailing line breaks are removed, e.g. "ok\r\n" becomes "ok".
            Output = (await outputTask).TrimEnd('\r', '\n');
            Errors = (await errorTask).TrimEnd('\r', '\n');

            ExitCode = process.ExitCode;
            if (ExitCode == 0)
            {
                return true;
            }

            FailureMessage = $"Process '{ProcessDescription}' with command '{Command}' exited with exit code {ExitCode}";
            return false;
        }

        public string GetOutput() => Output;

        public string GetErrors() => Errors;
    }
}
