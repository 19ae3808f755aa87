using System.Formats.Tar;
using System.IO.Compression;
using DALDANEX.DependencyInjection.Extensions;
using GaldaRel.VpnAddOn;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.VpnAddOn;

public class VpnAddOnPackageTests
{
    [Fact]
    public async Task AddOnIsATarGzOfThePackageWithUserAndServerSubstituted()
    {
        using var provider = new ServiceCollection().UseAutoRegistration().BuildServiceProvider();

        var addOn = await provider.GetRequiredService<IVpnAddOnManager>().CreateVpnAddOnAsync("4711-guid", "vpn.galdarel.local", "remote 127.0.0.1 1194");

        var files = Files(addOn.GetEncodedStreamContent());

        Assert.Equal(await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "_openVpnClientPackage", "VERSION")), files["VERSION"]);
        Assert.Equal(files["VERSION"].Split('\n')[0].Trim(), addOn.Version);
        Assert.Equal("remote 127.0.0.1 1194", files["client.conf"]);
        Assert.Contains("USERGUID=\"4711-guid\"", files["hconnectvpnfiles/userguid.sh"]);
        Assert.Contains("CLOUDSERVER=\"vpn.galdarel.local\"", files["hconnectvpnfiles/userguid.sh"]);
        Assert.All(new[] { "CCU1/openvpn.sh", "CCUARM/", "www/index.html", "hconnectvpnfiles/startvpn.sh", "hconnectvpnfiles/ccu2_hconnectvpn-addon.cfg", "hconnectvpn", "update_script" },
                   name => Assert.Contains(name, files.Keys));
    }

    /// <summary>
    /// The files (name -> text) of a base64 tar.gz.
    /// </summary>
    internal static Dictionary<string, string> Files(string base64TarGz)
    {
        var files = new Dictionary<string, string>();
        using var reader = new TarReader(new GZipStream(new MemoryStream(Convert.FromBase64String(base64TarGz)), CompressionMode.Decompress));
        while (reader.GetNextEntry() is { } entry)
        {
            files[entry.Name] = entry.DataStream == null ? "" : new StreamReader(entry.DataStream).ReadToEnd();
        }

        return files;
    }
}
