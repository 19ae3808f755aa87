/*
 * Puts the licence PDF script in place at its command path if none is there, calls the endpoint,
 * and compares the streamed bytes with the file written under /app/documents. A second call
 * without temporaryAccessToken must fail with 400 and report exit code 2. Dispose removes only the
 * script, folder or file this test created.
 */
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.LicensePdf;

/// <summary>
/// GET /State/GenerateLicensePdf runs the licence PDF command (fixed path /bin/createLicensePdf.sh, here the stand-in
/// script, installed for the test) and streams the PDF it wrote to /app/documents.
/// </summary>
[Collection(SystemCollection.Name)]
public class LicensePdfTests(SystemFixture system) : IDisposable
{
    private const string Command = "/bin/createLicensePdf.sh";
    private const string Documents = "/app";

    /// <summary>
    /// Field initializers run in declaration order for each test instance, so the script is
    /// installed before the /app check. _installed is true only if this instance copied the script.
    /// </summary>
    private readonly bool _installed = Install();
    /// <summary>
    /// /app is deleted in Dispose only when it did not exist before the test.
    /// </summary>
    private readonly bool _documentsCreated = !Directory.Exists(Documents);
    /// <summary>
    /// A new payment id for each instance keeps the PDF file name unique.
    /// </summary>
    private readonly string _paymentId = $"PAYID-{Guid.NewGuid():N}";

    private static bool Install()
    {
        if (File.Exists(Command))
        {
            return false;
        }

        File.Copy(Path.Combine(AppContext.BaseDirectory, "scripts", "createLicensePdf.sh"), Command);
        return true;
    }

    [Fact]
    public async Task GenerateLicensePdfStreamsThePdfItsCommandWrote()
    {
        var pdf = await system.Gateway.Main.GetByteArrayAsync($"/State/GenerateLicensePdf?paypalPaymentId={_paymentId}&temporaryAccessToken=token&userId=7");

        Assert.Equal(File.ReadAllBytes($"/app/documents/{_paymentId}.pdf"), pdf);
        Assert.StartsWith("%PDF-", System.Text.Encoding.ASCII.GetString(pdf));

        // The same payment id without a token must make the command exit with code 2, which the
        // endpoint answers with 400.
        using var failed = await system.Gateway.Main.GetAsync($"/State/GenerateLicensePdf?paypalPaymentId={_paymentId}&userId=7");
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, failed.StatusCode);
        Assert.Contains("exit code 2", await failed.Content.ReadAsStringAsync());
    }

    public void Dispose()
    {
        if (_installed)
        {
            File.Delete(Command);
        }

        if (_documentsCreated)
        {
            Directory.Delete(Documents, recursive: true);
        }
        else
        {
            File.Delete($"/app/documents/{_paymentId}.pdf");
        }
    }
}
