/*
 * Settings of the secure shell feature: key location, default host, known hosts and configured
 * processes. Both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace DALDANEX.SecureShell.Configuration
{
    public class SecureShellConfiguration
    {
        public string KeyPath { get; set; }
        public string DefaultHost { get; set; }
        public List<SecureShellHostDescriptor> Hosts { get; set; } = new();
        public List<SecureShellExecuteProcessDescriptor> ExecuteProcessOptions { get; set; } = new();
    }
}
