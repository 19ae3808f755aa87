using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using GaldaRel.Controllers;
using GaldaRel.Models.Controller;
using GaldaRel.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GaldaRel.Tests.VpnAddOn;

/// <summary>
/// The VPN add-on and OpenVPN Connect actions of the running program against the OpenVPN admin stand-in.
/// </summary>
[Collection(SystemCollection.Name)]
public class VpnClientActionsTests(SystemFixture system)
{
    /// <summary>
    /// The package directory must be present in the test output; otherwise reading Version in the
    /// static initializer throws and every test of the class fails.
    /// </summary>
    private static readonly string VersionFile = Path.Combine(AppContext.BaseDirectory, "_openVpnClientPackage", "VERSION");

    private static readonly string Version = File.ReadLines(VersionFile).First().Trim();

    /// <summary>
    /// Every action goes to the one shared program, so tests must not depend on each other's users.
    /// </summary>
    private Task<JObject> PostAsync(string action, object model) => system.Gateway.PostEncryptedAsync<JObject>(action, model);

    private static string NewUser() => $"{Guid.NewGuid():N}.vpn@galdarel.local";

    /// <summary>
    /// The subject of the client certificate in an OpenVPN profile.
    /// </summary>
    private static string CertificateSubject(string profile)
        => X509Certificate2.CreateFromPem(profile.AsSpan()[(profile.IndexOf("<cert>") + 6)..profile.IndexOf("</cert>")]).Subject;

    /// <summary>
    /// The files (name -> text) of a base64 tar.gz.
    /// </summary>
    private static Dictionary<string, string> Files(JToken base64TarGz)
    {
        var files = new Dictionary<string, string>();
        // The stream chain decodes base64, then un-gzips, then reads the tar entries in order.
        using var reader = new TarReader(new GZipStream(new MemoryStream(Convert.FromBase64String((string)base64TarGz!)), CompressionMode.Decompress));
        // GetNextEntry returns null at the end of the archive, which ends the loop.
        while (reader.GetNextEntry() is { } entry)
        {
            files[entry.Name] = entry.DataStream == null ? "" : new StreamReader(entry.DataStream).ReadToEnd();
        }

        return files;
    }

    [Fact]
    public async Task VpnGetVersionInfoAnswersTheAddOnVersionAndPackageName()
    {
        var user = NewUser();

        var info = await PostAsync("VpnGetVersionInfo", new VpnCreateClientPackageRequestModel { Username = user });

        Assert.Equal(0, (int)info["ExitCode"]!);
        // The labels are padded with spaces, and the expected text must match that spacing
        // exactly.
        Assert.Contains($"Packagename        : hconnectvpn_addon_{user}-{Version}.tar.gz", (string)info["StdOutput"]!);
        Assert.Contains($"Packageversion     : {Version}", (string)info["StdOutput"]!);
    }

    [Fact]
    public async Task VpnCreateClientPackageGeneratesTheCertificateAndVpnUpdateClientPackagePacksItAgain()
    {
        var model = new VpnCreateClientPackageRequestModel
        {
            Username = NewUser(), EmailAddress = "vpn@galdarel.local", City = "Kiel", State = "SH", Country = "DE",
            Organization = "GaldaRel", OrganisationUnit = "VPN", UserGuid = Guid.NewGuid().ToString(), CloudServer = "vpn.galdarel.local"
        };

        var created = await PostAsync("VpnCreateClientPackage", model);
        // Comparing a tuple checks all three fields at once, and a failure shows every value.
        Assert.Equal((0, $"hconnectvpn_addon_{model.Username}-{Version}.tar.gz", Version),
                     ((int)created["ExitCode"]!, (string?)created["ClientPackageName"], (string?)created["ClientPackageVersion"]));
        var files = Files(created["ClientPackageEncodedBinary"]!);
        Assert.Equal(await File.ReadAllTextAsync(VersionFile), files["VERSION"]);
        Assert.All(new[] { "CCU1/openvpn.sh", "CCUARM/", "www/index.html", "hconnectvpnfiles/startvpn.sh", "hconnectvpnfiles/ccu2_hconnectvpn-addon.cfg", "hconnectvpn", "update_script" },
                   name => Assert.Contains(name, files.Keys));
        Assert.Contains($"USERGUID=\"{model.UserGuid}\"", files["hconnectvpnfiles/userguid.sh"]);
        Assert.Contains("CLOUDSERVER=\"vpn.galdarel.local\"", files["hconnectvpnfiles/userguid.sh"]);
        Assert.Contains("remote 127.0.0.1 1194", files["client.conf"]);
        Assert.Contains($"CN={model.Username}", CertificateSubject(files["client.conf"]));
        Assert.Contains("O=GaldaRel", CertificateSubject(files["client.conf"]));

        var updated = await PostAsync("VpnUpdateClientPackage", model);
        Assert.Equal(0, (int)updated["ExitCode"]!);
        // Dictionary equality requires the same names and texts, so the update must repack exactly
        // what the create produced.
        Assert.Equal(files, Files(updated["ClientPackageEncodedBinary"]!));

        // the user has a certificate already: the OpenVPN admin service refuses a second one
        var again = await PostAsync("VpnCreateClientPackage", model);
        Assert.Equal((5, $"A client certificate of '{model.Username}' exists already"), ((int)again["ExitCode"]!, (string?)again["Failure"]));
        Assert.Null(again["ClientPackageEncodedBinary"]?.Value<string>());
    }

    [Fact]
    public async Task ClientConnectivityTestReportsTheConnectedClientAndTheReachabilityOfItsCcu()
    {
        using var openVpn = new HttpClient { BaseAddress = new Uri(system.StandIns.Url("OpenVpnAdmin")) };
        var users = new[] { GaldaRelHostFixture.Account, SystemFixture.Unreachable };
        try
        {
            foreach (var user in users)
            {
                (await openVpn.PostAsync($"/standin/clients/connect?username={user}&virtualIpAddress={system.StandIns.CcuHost}", null)).EnsureSuccessStatusCode();
            }

            // The request carries only the first user, and the answer must report that user as
            // connected with no failure.
            var state = await PostAsync("ClientConnectivityTest", new VpnClientConnectivityRequestModel { Username = users[0] });
            Assert.Equal((true, system.StandIns.CcuHost, null), ((bool)state["Connected"]!, (string?)state["VirtualIpAddress"], (string?)state["Failure"]));

            // a program whose CCU does not answer (nothing listens on 127.0.0.3)
            var failed = await (await system.UnreachableAsync()).PostEncryptedAsync<JObject>("ClientConnectivityTest", new VpnClientConnectivityRequestModel { Username = users[1] }, users[1]);
            Assert.True((bool)failed["Connected"]!);
            Assert.Contains("network failure", (string?)failed["Failure"]);
        }
        finally
        {
            // Cleanup ignores the response status, so both users are disconnected even if one call
            // fails.
            foreach (var user in users)
            {
                await openVpn.PostAsync($"/standin/clients/disconnect?username={user}", null);
            }
        }
    }

    [Fact]
    public async Task CreateOpenVpnConnectSettingsReturnsAProfileAndRevokeOpenVpnConnectClientRevokesIt()
    {
        var model = new VpnClientRequestModel { Username = NewUser(), EmailAddress = "app@galdarel.local", Country = "DE" };

        var created = await PostAsync("CreateOpenVpnConnectSettings", model);
        Assert.Equal(0, (int)created["ExitCode"]!);
        var profile = Assert.Single(created["MultipleOpenVpnSettings"]!);
        // The first profile of a user gets the common name with the suffix _1.
        Assert.Equal($"{model.Username}_1", (string?)profile["CommonName"]);
        Assert.Contains($"CN={model.Username}_1", CertificateSubject((string)profile["OpenVpnSettings"]!));

        var revoked = await PostAsync("RevokeOpenVpnConnectClient", model);
        Assert.Equal((0, $"Revoked: {model.Username}_1"), ((int)revoked["ExitCode"]!, (string?)revoked["StdOutput"]));

        // the revoked profile is no longer returned
        var next = await PostAsync("CreateOpenVpnConnectSettings", model);
        // After the revoke, the next profile gets _2 rather than reusing _1.
        Assert.Equal($"{model.Username}_2", (string?)Assert.Single(next["MultipleOpenVpnSettings"]!)["CommonName"]);
    }

    [Theory]
    [InlineData("VpnUpdateClientPackage", 5, "StdError", "No certificate of '{0}'")]
    [InlineData("RevokeOpenVpnConnectClient", 5, "Failure", "No OpenVPN Connect certificate of '{0}'")]
    [InlineData("ClientConnectivityTest", null, "Failure", "The VPN client '{0}' is not connected")]
    public async Task AnUnknownUserAtTheOpenVpnAdminServiceIsReported(string action, int? exitCode, string field, string message)
    {
        var user = NewUser();

        var result = await PostAsync(action, new VpnCreateClientPackageRequestModel { Username = user });

        // For ClientConnectivityTest the answer has no exit code, and the cast of the null token
        // gives null, which matches the null exit code in its InlineData.
        Assert.Equal((exitCode, string.Format(message, user)), ((int?)result["ExitCode"], (string?)result[field]));
        // A missing Connected field counts as false, so answers of actions without that field pass
        // this check.
        Assert.False((bool?)result["Connected"] ?? false);
    }
}
