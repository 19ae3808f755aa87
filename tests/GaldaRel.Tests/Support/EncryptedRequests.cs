using System.Text;
using DALDANEX.Encryption;
using Newtonsoft.Json;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// Requests of the encrypted actions (/Homematic/...): the model as the program's EncryptedTransferObject under the key
/// of its settings, the answer decrypted.
/// </summary>
public static class EncryptedRequests
{
    /// <summary>
    /// The same key encrypts the requests and decrypts the answers.
    /// </summary>
    private static string Key => GaldaRelHostFixture.Settings["Encryption:TransferObjectKey"]!;

    /// <summary>
    /// Posts the model encrypted for the account (default <see cref="GaldaRelHostFixture.Account"/>) under the key (default the program's).
    /// </summary>
    public static Task<HttpResponseMessage> SendEncryptedAsync(this GaldaRelHostFixture gateway, string action, object model, string? account = null, string? key = null)
        => gateway.Main.PostAsync("/Homematic/" + action, new StringContent(
               JsonConvert.SerializeObject(EncryptedTransferObject.Encrypt(JsonConvert.SerializeObject(model), key ?? Key, account ?? GaldaRelHostFixture.Account)), Encoding.UTF8, "application/json"));

    /// <summary>
    /// Posts the encrypted model for the account (default <see cref="GaldaRelHostFixture.Account"/>), asserts a success status and returns the decrypted answer.
    /// </summary>
    public static async Task<TResult> PostEncryptedAsync<TResult>(this GaldaRelHostFixture gateway, string action, object model, string? account = null)
    {
        // No key is passed, so the request is always under the program's key.
        using var response = await gateway.SendEncryptedAsync(action, model, account);
        // The body is read before the assert, so a failure shows what the program answered.
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{action}: {response.StatusCode} {body}");
        // The answer is itself an EncryptedTransferObject and is decrypted with the program's key
        // into TResult.
        return (TResult)JsonConvert.DeserializeObject<EncryptedTransferObject>(body)!.Decrypt(Key, typeof(TResult))!;
    }
}
