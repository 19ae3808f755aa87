/*
 * Contract of a builder-style runner for local commands: choose the command, optionally describe
 * it and add arguments, execute it, then read the exit code, failure message and outputs.
 */
using System.Threading.Tasks;

namespace DALDANEX.SecureShell.Interfaces
{
    public interface IExecuteCommandProcess
    {
        int ExitCode { get; }
        string FailureMessage { get; }

        IExecuteCommandProcess ForCommand(string command);
        IExecuteCommandProcess WithProcessDescription(string processDescription);
        IExecuteCommandProcess WithArguments(params object[] arguments);
        Task<bool> ExecuteAsync();
        string GetOutput();
        string GetErrors();
    }
}
