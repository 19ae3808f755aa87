using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DALDANEX.Encryption;

/// <summary>
/// The encrypted body of a request or response: the JSON of a model, encrypted with AES (CBC, PKCS7)
/// under a key derived (SHA-256) from a shared secret of the settings.
/// </summary>
public class EncryptedTransferObject
{
    private const int IvLength = 16;

    /// <summary>
    /// The account (user name) the request is made for. Not encrypted.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Base64 of the initialization vector followed by the cipher text.
    /// </summary>
    public string Content { get; set; }

    /// <summary>
    /// Encrypts a text.
    /// </summary>
    public static EncryptedTransferObject Encrypt(string plainText, string key, string username = null)
    {
        using Aes aes = CreateAes(key);
        byte[] iv = RandomNumberGenerator.GetBytes(IvLength);
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? string.Empty), iv);

        byte[] data = new byte[IvLength + cipher.Length];
        iv.CopyTo(data, 0);
        cipher.CopyTo(data, IvLength);

        return new EncryptedTransferObject { Username = username, Content = Convert.ToBase64String(data) };
    }

    /// <summary>
    /// Decrypts the JSON of a model of the given type. Throws a <see cref="CryptographicException"/> (or <see cref="FormatException"/>) when the content does not decrypt with the key.
    /// </summary>
    public object Decrypt(string key, Type modelType)
    {
        byte[] data = Convert.FromBase64String(Content ?? throw new CryptographicException("The transfer object has no content"));
        if (data.Length <= IvLength)
        {
            throw new CryptographicException("The content of the transfer object is too short");
        }

        using Aes aes = CreateAes(key);
        return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(IvLength), data.AsSpan(0, IvLength))), modelType);
    }

    private static Aes CreateAes(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            throw new ArgumentNullException(nameof(key), "No key for the transfer object encryption");
        }

        Aes aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return aes;
    }
}
