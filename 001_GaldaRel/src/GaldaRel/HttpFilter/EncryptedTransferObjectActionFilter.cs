namespace GaldaRel.HttpFilter;

/// <summary>
/// Decrypts the transfer object of a request into its model, sets user and gateway, encrypts the result.
/// </summary>
public class EncryptedTransferObjectActionFilter : IEncryptedTransferObjectActionFilter
{
    // TODO(area G): members and implementation (see the callers)
}
