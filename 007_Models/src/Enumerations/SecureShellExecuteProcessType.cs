/*
 * Selects whether a configured process runs as a local process or over secure shell.
 */
namespace DALDANEX.SecureShell.Enumerations
{
    public enum SecureShellExecuteProcessType
    {
        Local,
        SecureShell
    }
}
