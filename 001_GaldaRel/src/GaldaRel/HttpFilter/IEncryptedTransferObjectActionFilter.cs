namespace GaldaRel.HttpFilter;

/// <summary>
/// An action filter that decrypts the transfer object of a request into its model.
/// </summary>
public interface IEncryptedTransferObjectActionFilter
{
    // TODO(area G): members (see the callers)
}
