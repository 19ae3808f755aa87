using System;

namespace GaldaRel.HttpFilter;

/// <summary>
/// An action filter that decrypts the transfer object of a request into its model.
/// </summary>
public interface IEncryptedTransferObjectActionFilter
{
    /// <summary>
    /// The type of the model the transfer object is decrypted into.
    /// </summary>
    Type ModelType { get; set; }

    /// <summary>
    /// Whether and when the gateway of the user is resolved.
    /// </summary>
    RequestGatewayMode GatewayMode { get; set; }
}
