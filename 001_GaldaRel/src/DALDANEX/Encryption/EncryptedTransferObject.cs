namespace DALDANEX.Encryption;

/// <summary>
/// The encrypted body of a request or response.
/// </summary>
public class EncryptedTransferObject
{
    // TODO(area G): members and implementation (see the callers)
}
