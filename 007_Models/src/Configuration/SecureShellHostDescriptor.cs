/*
 * Describes one host by Id: its address, its port and its login user. It also names an
 * authentication method along with the credentials it may use, a password and a key name.
 */
using DALDANEX.SecureShell.Enumerations;

namespace DALDANEX.SecureShell.Configuration
{
    public class SecureShellHostDescriptor
    {
        public string Id { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string KeyName { get; set; }
        public SecureShellAuthMethod AuthMethod { get; set; }
    }
}
