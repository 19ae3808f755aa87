/*
 * Runs the configured processes over the fixture's sshd through the secure shell manager. It
 * checks exit codes, console output and the files the scripts write. The main test chains create,
 * reset, remove and revoke on one user, then revokes again to get a failure. The second test shows
 * that an unknown process name gives a failed result with exit code -1 and an init exception
 * instead of a thrown error.
 */
using DALDANEX.SecureShell.Classes;
using DALDANEX.SecureShell.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.SecureShell;

/// <summary>
/// The four processes of the program's settings (stand-in scripts) run through SecureShellManager over SSH (the program runs
/// them Local: RemoteProxyActionsTests).
/// </summary>
public class SecureShellManagerTests(OpenSshServerFixture sshd) : IClassFixture<OpenSshServerFixture>
{
    /// <summary>
    /// Looks the process up by name in the provider's settings, which CreateProvider switched to
    /// SSH, and passes the arguments in the order given.
    /// </summary>
    private static Task<ExecuteProcessResult> Run(IServiceProvider provider, string process, params object[] arguments) =>
        provider.SecureShellManager()
            .CreateProcess(process)
            .WithProcessDescription(process)
            .WithArguments(arguments)
            .WithCorrelationInformation("test")
            .ExecuteAsync();

    [Fact]
    public async Task ProcessesRunTheirScriptsOverSshAndReturnExitCodeAndOutput()
    {
        using var provider = sshd.CreateProvider();
        var user = $"{Guid.NewGuid():N}.ssh@galdarel.local";
        var id = user.Replace('.', '-');
        var entry = Path.Combine(AppContext.BaseDirectory, "scripts", "state", "proxies", id);
        // The space, quote, dollar, backtick and backslash check that the argument reaches the
        // remote script unchanged through the shell.
        const string password = "pa ss\"$HOME`x\\";

        var created = await Run(provider, "CreateHomematicRemoteProxy", id, user, "127.0.0.2", password);
        Assert.True(created.Success, created.Error);
        Assert.Equal(0, created.ExitCode);
        Assert.Equal($"Proxy entry hm_{user} -> 127.0.0.2 written", created.ProcessOutputConsole);
        // On success Result carries the same text as stdout.
        Assert.Equal(created.ProcessOutputConsole, created.Result);
        Assert.Equal($"{user}:{password}\n", File.ReadAllText(entry + ".htpasswd"));
        Assert.Contains("proxy_pass http://127.0.0.2/;", File.ReadAllText(entry + ".conf"));

        var reset = await Run(provider, "ResetProxy", id, user, "new");
        Assert.Equal((0, $"Proxy entry hm_{user} reset"), (reset.ExitCode, reset.ProcessOutputConsole));
        Assert.Equal($"{user}:new\n", File.ReadAllText(entry + ".htpasswd"));

        var removed = await Run(provider, "RemoveProxy", user, id);
        Assert.Equal((0, $"Proxy entry hm_{user} removed"), (removed.ExitCode, removed.ProcessOutputConsole));
        Assert.False(File.Exists(entry + ".conf"));

        var revoked = await Run(provider, "RevokeClient", user);
        Assert.Equal((0, $"Client {user} revoked"), (revoked.ExitCode, revoked.ProcessOutputConsole));
        Assert.Contains(user, File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scripts", "state", "openvpn", "revoked.txt")));

        // A second revoke of the same user fails with exit code 1. The message may arrive on
        // either stream, so both are searched, and Error carries it too.
        var failed = await Run(provider, "RevokeClient", user);
        Assert.False(failed.Success);
        Assert.Equal(1, failed.ExitCode);
        Assert.Contains($"Client {user} is revoked already", failed.ProcessOutputConsole + failed.ProcessErrorConsole);
        Assert.Contains($"Client {user} is revoked already", failed.Error);
    }

    [Fact]
    public async Task ProcessMissingFromTheSettingsFails()
    {
        using var provider = sshd.CreateProvider();

        var descriptor = provider.SecureShellManager().CreateProcess("CreateNginxProxy");
        var result = await descriptor.WithArguments("user").ExecuteAsync();

        // The unknown name is recorded on the descriptor when it is created. ExecuteAsync still
        // returns a result instead of throwing.
        Assert.Contains("'CreateNginxProxy'", descriptor.InitException?.Message);
        Assert.False(result.Success);
        Assert.Equal(-1, result.ExitCode);
        Assert.False(string.IsNullOrEmpty(result.Error));
    }
}
