/*
 * Builds an OpenVPN add-on package with a tar manager from template files in
 * "_openVpnClientPackage" under the application base directory. The package version is the first
 * line of that directory's VERSION file. CreateVpnAddOnAsync reads the version, gets a tar manager
 * from the service provider, adds the supplied client configuration, four subdirectories, scripts
 * and configs under "hconnectvpnfiles/" and three root files, and returns the manager to the
 * caller. Only userguid.sh receives the user GUID and cloud server as substitutions.
 */
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.TarManager;

namespace GaldaRel.VpnAddOn;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

[AutoRegisterTransient(typeof(IVpnAddOnManager))]
public class VpnAddOnManager : IVpnAddOnManager
{
    /// <summary>
    /// Gets the <see cref="IServiceProvider"/> DI interface
    /// </summary>
    private IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// Instantiates a new instance of type <see cref="VpnAddOnManager"/>
    /// </summary>
    /// <param name="serviceProvider">The DI service provider interface</param>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="serviceProvider"/> is null</exception>
    public VpnAddOnManager(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    /// <summary>
    /// Gets the version of the local OpenVPN Client package
    /// </summary>
    public async Task<string> GetVpnAddOnVersionAsync()
    {
        string tarDirectory = Path.Combine(AppContext.BaseDirectory, "_openVpnClientPackage");

        string[] lines = await File.ReadAllLinesAsync(Path.Combine(tarDirectory, "VERSION"));
        // Uses only the trimmed first line; a missing file throws FileNotFoundException and an
        // empty file throws IndexOutOfRangeException.
        return lines[0].Trim();
    }

    /// <inheritdoc cref="IVpnAddOnManager.CreateVpnAddOnAsync"/>
    public async Task<ITarManager> CreateVpnAddOnAsync(string userGuid, string cloudServer, string clientConfig)
    {
        // The version is read before any manager exists, so a missing VERSION file fails the call
        // before anything is added.
        string version = await GetVpnAddOnVersionAsync();
        string tarDirectory = Path.Combine(AppContext.BaseDirectory, "_openVpnClientPackage");

        ITarManager tarManager = ServiceProvider.TarManager().WithVersion(version);

        // Only the userguid.sh entry below receives these values, keyed SET_USERGUID and
        // SET_CLOUDSERVER.
        Dictionary<string, string> secondShBashVariables = new()
        {
            { "SET_USERGUID", userGuid },
            { "SET_CLOUDSERVER", cloudServer }
        };

        // The caller's configuration text goes in as client.conf; no template file supplies it.
        tarManager.AddString(clientConfig, "client.conf");

        tarManager.AddDirectory(Path.Combine(tarDirectory, "CCU1"), "CCU1");
        tarManager.AddDirectory(Path.Combine(tarDirectory, "CCU2"), "CCU2");
        tarManager.AddDirectory(Path.Combine(tarDirectory, "CCUARM"), "CCUARM");
        tarManager.AddDirectory(Path.Combine(tarDirectory, "www"), "www");
        tarManager.AddFile(Path.Combine(tarDirectory, "startvpn.sh"), "hconnectvpnfiles/");
        // This is the only entry with substitutions; the other scripts are added unchanged.
        tarManager.AddFile(Path.Combine(tarDirectory, "userguid.sh"), "hconnectvpnfiles/", "", substitutions: secondShBashVariables);
        tarManager.AddFile(Path.Combine(tarDirectory, "checkaccount.sh"), "hconnectvpnfiles/");
        tarManager.AddFile(Path.Combine(tarDirectory, "analyze.sh"), "hconnectvpnfiles/");
        tarManager.AddFile(Path.Combine(tarDirectory, "vpntest.sh"), "hconnectvpnfiles/");
        tarManager.AddFile(Path.Combine(tarDirectory, "ccu1_hconnectvpn-addon.cfg"), "hconnectvpnfiles/");
        tarManager.AddFile(Path.Combine(tarDirectory, "ccu2_hconnectvpn-addon.cfg"), "hconnectvpnfiles/");
        tarManager.AddFile(Path.Combine(tarDirectory, "ccuarm_hconnectvpn-addon.cfg"), "hconnectvpnfiles/");
        // These three files are added without a target path argument, unlike the scripts above
        // placed under "hconnectvpnfiles/".
        tarManager.AddFile(Path.Combine(tarDirectory, "hconnectvpn"));
        tarManager.AddFile(Path.Combine(tarDirectory, "VERSION"));
        tarManager.AddFile(Path.Combine(tarDirectory, "update_script"));

        return tarManager;
    }
}
