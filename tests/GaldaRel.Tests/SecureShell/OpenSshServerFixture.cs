/*
 * Runs a private sshd on a free loopback port for the SSH tests. InitializeAsync installs
 * openssh-server if the binary is absent. It then has the secure shell manager create a client key
 * pair and a host key pair in a temp folder, turns the client public key into authorized_keys with
 * ssh-keygen, writes an sshd_config, starts sshd and polls the port until it answers.
 * CreateProvider points the manager's settings at that key folder, port and the current user.
 * DisposeAsync kills sshd and deletes the folder.
 */
using System.Diagnostics;
using System.Text;
using DALDANEX.SecureShell.Enumerations;
using DALDANEX.SecureShell.Extensions;
using GaldaRel.Tests.Support;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GaldaRel.Tests.SecureShell;

/// <summary>
/// Debian's openssh-server (installed with apt-get when missing) on 127.0.0.1 with its own configuration, host key and
/// authorized_keys in a temp folder. The key pairs are made by the program's SecureShellManager.CreateKeyPair.
/// </summary>
public sealed class OpenSshServerFixture : IAsyncLifetime
{
    private const string Sshd = "/usr/sbin/sshd";
    private const string KeyName = "galdarel";

    /// <summary>
    /// Made in the field initializer, so the folder exists before InitializeAsync needs it.
    /// DisposeAsync deletes it with the keys, config and pid file inside.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("galdarel-sshd-").FullName;
    private readonly StringBuilder _log = new();
    private Process? _sshd;

    /// <summary>
    /// Chosen when the fixture is built and used both in sshd_config and in the host settings of
    /// CreateProvider.
    /// </summary>
    public int Port { get; } = GaldaRelHostFixture.FreeLoopbackPort();

    private string KeyPath => Path.Combine(_directory, "keys");

    /// <summary>
    /// The secure shell manager with the program's settings, its processes run over SSH with the stand-in scripts of the
    /// program's folder, the host of the settings being this server.
    /// </summary>
    public ServiceProvider CreateProvider()
    {
        var settings = GaldaRelHostFixture.Settings;
        var overrides = new Dictionary<string, string?>
        {
            ["SecureShell:KeyPath"] = KeyPath,
            ["SecureShell:Hosts:0:Port"] = Port.ToString(),
            ["SecureShell:Hosts:0:Username"] = Environment.UserName,
        };
        // Each configured process keeps its other settings. Its Command is made absolute under the
        // test output folder and its ExecuteProcess is set to SecureShell, so the manager runs the
        // script over SSH on this server.
        foreach (var option in settings.GetSection("SecureShell:ExecuteProcessOptions").GetChildren())
        {
            overrides[$"{option.Path}:Command"] = Path.Combine(AppContext.BaseDirectory, option["Command"]!);
            overrides[$"{option.Path}:ExecuteProcess"] = nameof(SecureShellExecuteProcessType.SecureShell);
        }

        // The overrides are added after the program's settings, so their keys win.
        return new ServiceCollection()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddConfiguration(settings).AddInMemoryCollection(overrides).Build())
            .AddLogging()
            .UseSecureShellManager()
            .BuildServiceProvider();
    }

    public async Task InitializeAsync()
    {
        if (!File.Exists(Sshd))
        {
            await RunAsync("apt-get", "update");
            await RunAsync("apt-get", "install", "-y", "--no-install-recommends", "openssh-server");
        }

        Directory.CreateDirectory("/run/sshd"); // privilege separation directory
        Directory.CreateDirectory(KeyPath);
        using (var provider = CreateProvider())
        {
            // Both pairs land in KeyPath because CreateProvider sets SecureShell:KeyPath. The next
            // lines read them as name.key and name.pub.
            provider.SecureShellManager().CreateKeyPair(KeyName);
            provider.SecureShellManager().CreateKeyPair("host");
        }

        var hostKey = Path.Combine(KeyPath, "host.key");
        // sshd refuses a private host key that others can read, so the mode is cut to owner read
        // and write.
        File.SetUnixFileMode(hostKey, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        var authorizedKeys = Path.Combine(_directory, "authorized_keys");
        // ssh-keygen -i -m PEM reads the manager's public key as PEM and prints it in the one-line
        // OpenSSH form that authorized_keys takes.
        await File.WriteAllTextAsync(authorizedKeys, await RunAsync("ssh-keygen", "-i", "-m", "PEM", "-f", Path.Combine(KeyPath, KeyName + ".pub")));
        var config = Path.Combine(_directory, "sshd_config");
        // StrictModes no lets sshd use the temp-folder authorized_keys without checking the
        // ownership of its path. The disabled PAM, password and keyboard-interactive options leave
        // public-key login with the generated pair.
        await File.WriteAllLinesAsync(config,
        [
            "ListenAddress 127.0.0.1", $"Port {Port}", $"HostKey {hostKey}", $"PidFile {_directory}/sshd.pid",
            $"AuthorizedKeysFile {authorizedKeys}", "StrictModes no", "UsePAM no", "PasswordAuthentication no",
            "KbdInteractiveAuthentication no", "PubkeyAuthentication yes", "PermitRootLogin prohibit-password",
        ]);

        // -D keeps sshd in the foreground, so this Process is the server itself. -e sends its log
        // to stderr, which is collected for the startup error.
        _sshd = new Process { StartInfo = new ProcessStartInfo(Sshd, ["-D", "-e", "-f", config]) { RedirectStandardError = true } };
        // The lock is needed because the handler runs on another thread while the startup loop may
        // read _log.
        _sshd.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
        _sshd.Start();
        _sshd.BeginErrorReadLine();

        // Polls every 100 ms. Once sshd has exited, or after more than 100 retries (about ten
        // seconds), it throws with sshd's log.
        for (var attempt = 0; !await GaldaRelHostFixture.AcceptsConnections(Port); attempt++)
        {
            if (_sshd.HasExited || attempt > 100)
            {
                throw new InvalidOperationException($"sshd does not listen on 127.0.0.1:{Port}: {_log}");
            }

            await Task.Delay(100);
        }
    }

    public async Task DisposeAsync()
    {
        if (_sshd != null)
        {
            if (!_sshd.HasExited)
            {
                // Kills child sessions too. The wait below makes sure the process is gone before
                // its folder is deleted.
                _sshd.Kill(entireProcessTree: true);
            }

            await _sshd.WaitForExitAsync();
            _sshd.Dispose();
        }

        Directory.Delete(_directory, recursive: true);
    }

    /// <summary>
    /// Runs a tool to completion and returns its stdout, or throws with its stderr on a non-zero
    /// exit code.
    /// </summary>
    private static async Task<string> RunAsync(string command, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        // Keeps apt from prompting during the install.
        startInfo.Environment["DEBIAN_FRONTEND"] = "noninteractive";
        startInfo.Environment["RUNLEVEL"] = "1"; // the package's postinst starts no sshd of its own
        using var process = Process.Start(startInfo)!;
        // Stdout is read in the background while stderr is awaited, so neither pipe can fill up
        // and block the child.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return process.ExitCode == 0 ? await output : throw new InvalidOperationException($"{command} failed: {error}");
    }
}
