/*
 * Configures one named process: the host and command it runs with, and whether it runs locally or
 * over secure shell.
 */
using DALDANEX.SecureShell.Enumerations;

namespace DALDANEX.SecureShell.Configuration
{
    public class SecureShellExecuteProcessDescriptor
    {
        public string Process { get; set; }
        public string Host { get; set; }
        public string Command { get; set; }
        public SecureShellExecuteProcessType ExecuteProcess { get; set; }
    }
}
