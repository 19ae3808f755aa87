using System.Text;
using DALDANEX.Encryption;
using Microsoft.Extensions.Configuration;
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
    /// The program's settings (appsettings.json of the build output).
    /// </summary>
    public static IConfiguration Settings { get; } =
        new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();

    /// <summary>
    /// The account of the self-hosted program (Configuration:Username).
    /// </summary>
    public static string Account => Settings["Configuration:Username"]!;

    private static string Key => Settings["Encryption:TransferObjectKey"]!;

    /// <summary>
    /// Posts the encrypted model for the account (default <see cref="Account"/>), asserts a success status and returns the decrypted answer.
    /// </summary>
    public static async Task<TResult> PostEncryptedAsync<TResult>(this GaldaRelHostFixture gateway, string action, object model, string? account = null)
    {
        var request = EncryptedTransferObject.Encrypt(JsonConvert.SerializeObject(model), Key, account ?? Account);
        using var response = await gateway.Main.PostAsync("/Homematic/" + action,
            new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{action}: {response.StatusCode} {body}");
        return (TResult)JsonConvert.DeserializeObject<EncryptedTransferObject>(body)!.Decrypt(Key, typeof(TResult))!;
    }
}
