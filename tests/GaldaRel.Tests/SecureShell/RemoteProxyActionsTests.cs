/*
 * Drives the proxy and VPN user actions through encrypted posts to the running program. It checks
 * their answers and the files the scripts leave under scripts/state. Create writes an htpasswd
 * entry and reset replaces the password. DeleteVpnUser removes the proxy config and adds the user
 * to revoked.txt. Deactivating the removed proxy then answers exit code 1 with an error. All steps
 * share one user and depend on this order.
 */
using GaldaRel.Models.Controller;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.SecureShell;

/// <summary>
/// The proxy and VPN user actions of the running program (encrypted requests) run the processes of its settings.
/// </summary>
[Collection(SystemCollection.Name)]
public class RemoteProxyActionsTests(SystemFixture system)
{
    private Task<TResult> PostAsync<TResult>(string action, object model) => system.Gateway.PostEncryptedAsync<TResult>(action, model);

    [Fact]
    public async Task ProxyAndVpnUserActionsRunTheirProcesses()
    {
        // A new GUID per run keeps entries of earlier runs apart.
        var user = $"{Guid.NewGuid():N}.proxy@galdarel.local";
        // The scripts name entry files after the user with dots replaced by dashes.
        var entry = Path.Combine(AppContext.BaseDirectory, "scripts", "state", "proxies", user.Replace('.', '-'));
        var url = $"{GaldaRelHostFixture.Settings["Router:HomematicRemoteBaseUrl"]}/hm_{user}/";
        var model = new HomematicRemoteCreateProxyRequestModel { Username = user, HomematicRemotePassword = "secret", HomematicRemotePort = 2001 };

        var created = await PostAsync<HomematicRemoteCreateProxyResultModel>("HomematicRemoteCreateProxy", model);
        Assert.Equal((0, url, $"Proxy entry hm_{user} -> {system.StandIns.CcuHost} written"), (created.ExitCode, created.Url, created.StdOutput));
        Assert.Equal($"{user}:secret\n", File.ReadAllText(entry + ".htpasswd"));

        model.HomematicRemotePassword = "new";
        var reset = await PostAsync<HomematicRemoteCreateProxyResultModel>("HomematicRemoteResetProxy", model);
        Assert.Equal((0, url), (reset.ExitCode, reset.Url));
        Assert.Equal($"{user}:new\n", File.ReadAllText(entry + ".htpasswd"));

        var deleted = await PostAsync<HomematicDeleteVpnUserResultModel>("DeleteVpnUser", new HomematicDeleteVpnUserRequestModel { Username = user });
        Assert.Equal((0, $"Proxy entry hm_{user} removed"), (deleted.ExitCode, deleted.StdOutput));
        Assert.False(File.Exists(entry + ".conf"));
        Assert.Contains(user, File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scripts", "state", "openvpn", "revoked.txt")));

        // Runs after the deletion, so there is no entry left and the script fails. The action
        // still answers with a success status, carrying exit code 1 and the URL.
        var deactivated = await PostAsync<HomematicRemoteCreateProxyResultModel>("HomematicRemoteDeactivateProxy", model);
        Assert.Equal((1, url), (deactivated.ExitCode, deactivated.Url));
        Assert.Contains($"No proxy entry hm_{user}", deactivated.StdOutput);
        Assert.False(string.IsNullOrEmpty(deactivated.Error));
    }
}
