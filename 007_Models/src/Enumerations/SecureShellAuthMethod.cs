/*
 * Authentication methods for a host: none, username with password, or public key.
 */
namespace DALDANEX.SecureShell.Enumerations
{
    public enum SecureShellAuthMethod
    {
        None,
        UsernamePassword,
        PublicKey
    }
}
