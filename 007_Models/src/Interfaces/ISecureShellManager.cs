/*
 * Contract for creating a process descriptor by name, executing it into an ExecuteProcessResult,
 * and creating a named key pair.
 */
using DALDANEX.SecureShell.Classes;
using DALDANEX.SecureShell.Models;
using System.Threading.Tasks;

namespace DALDANEX.SecureShell.Interfaces
{
    public interface ISecureShellManager
    {
        ExecuteProcessDescriptor CreateProcess(string process);
        Task<ExecuteProcessResult> ExecuteProcessAsync(ExecuteProcessDescriptor executeProcessDescriptor);
        void CreateKeyPair(string keyName);
    }
}
