using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace GaldaRel.Tests.Support;

/// <summary>
/// Starts the program from its start (Program.cs in GaldaRel.dll) as a child process with real Kestrel on free
/// loopback ports, waits until it listens and stops it at the end. The program reads its appsettings.json,
/// then appsettings.Test.json (environment 'Test'), then the command-line settings of <see cref="CommandLine"/>.
/// At the end the callbacks it registered on the CCU stand-in are removed.
/// </summary>
public sealed class GaldaRelHostFixture : IAsyncLifetime
{
    /// <summary>The self-hosted user of the program's settings (Configuration:Username)</summary>
    public const string Account = "selfhosted@galdarel.local";

    private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

    private readonly StringBuilder _output = new();
    private readonly Dictionary<string, string> _settings;
    private Process? _process;

    public GaldaRelHostFixture() : this(new Dictionary<string, string>())
    {
    }

    /// <param name="settings">settings of this instance on top of <see cref="CommandLine"/> (e.g. GatewayMode=Router)</param>
    public GaldaRelHostFixture(Dictionary<string, string> settings) => _settings = settings;

    /// <summary>
    /// The program's settings as it reads them (appsettings.json, appsettings.Test.json of the build output)
    /// </summary>
    public static IConfiguration Settings { get; } = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                                                                                .AddJsonFile("appsettings.json").AddJsonFile("appsettings.Test.json").Build();

    /// <summary>Main port: HTTPS (self-signed certificate)</summary>
    public int MainPort { get; } = FreeLoopbackPort();

    /// <summary>XML-RPC port (Network:RpcPorts[0]): plain HTTP</summary>
    public int RpcPort { get; } = FreeLoopbackPort();

    /// <summary>BIN-RPC port (Network:RpcPorts[1])</summary>
    public int BinRpcPort { get; } = FreeLoopbackPort();

    /// <summary>
    /// Environment variables of the program's process on top of the test process's (for settings the program reads from
    /// the environment only, e.g. DebugSettings__Addresses__0)
    /// </summary>
    public Dictionary<string, string> EnvironmentVariables { get; } = new();

    /// <summary>Client of the main port, certificate validation off</summary>
    public HttpClient Main { get; private set; } = default!;

    /// <summary>Client of the XML-RPC port</summary>
    public HttpClient Rpc { get; private set; } = default!;

    /// <summary>What the program wrote to stdout and stderr so far</summary>
    public string Output
    {
        get
        {
            lock (_output)
            {
                return _output.ToString();
            }
        }
    }

    /// <summary>
    /// Settings passed as command-line arguments; they override appsettings.json and appsettings.Test.json.
    /// Add settings that depend on this run (e.g. URLs of stand-ins started before the program) here.
    /// </summary>
    private Dictionary<string, string> CommandLine() => new()
    {
        ["Network:ExternalAddress"] = $"127.0.0.1:{MainPort}",
        ["Network:LocalAddress"] = $"127.0.0.1:{MainPort}",
        ["Network:RpcPorts:0"] = RpcPort.ToString(),
        ["Network:RpcPorts:1"] = BinRpcPort.ToString(),
    };

    public async Task InitializeAsync()
    {
        var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GaldaRel.dll"));
        foreach (var (key, value) in CommandLine().Concat(_settings))
        {
            startInfo.ArgumentList.Add($"--{key}={value}");
        }
        startInfo.Environment["ASPNETCORE_ENVIRONMENT"] = "Test";
        foreach (var (key, value) in EnvironmentVariables)
        {
            startInfo.Environment[key] = value;
        }

        _process = new Process { StartInfo = startInfo };
        _process.OutputDataReceived += (_, e) => AppendOutput(e.Data);
        _process.ErrorDataReceived += (_, e) => AppendOutput(e.Data);
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator };
        Main = new HttpClient(handler) { BaseAddress = new Uri($"https://127.0.0.1:{MainPort}") };
        Rpc = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{RpcPort}") };

        var stopwatch = Stopwatch.StartNew();
        while (!await AcceptsConnections(MainPort) || !await AcceptsConnections(RpcPort))
        {
            if (_process.HasExited || stopwatch.Elapsed > StartTimeout)
            {
                throw new InvalidOperationException($"The program did not start listening on {MainPort} and {RpcPort}:\n{Output}");
            }

            await Task.Delay(200);
        }
    }

    /// <summary>
    /// Waits until the program wrote the text after the output position.
    /// </summary>
    public async Task WaitForOutputAsync(string text, int mark = 0)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!Output[mark..].Contains(text, StringComparison.Ordinal))
        {
            Assert.True(stopwatch.Elapsed < StartTimeout, $"'{text}' not written:\n{Output}");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Waits until the program discovered the devices of its CCU.
    /// </summary>
    public Task DiscoveredAsync() => WaitForOutputAsync("Finished DeviceDiscovery successfully");

    public async Task DisposeAsync()
    {
        Main?.Dispose();
        Rpc?.Dispose();

        if (_process == null)
        {
            return;
        }

        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
        }

        await _process.WaitForExitAsync();
        _process.Dispose();
        StandInsFixture.ForgetCallbacks(RpcPort);
    }

    private void AppendOutput(string? line)
    {
        if (line == null)
        {
            return;
        }

        lock (_output)
        {
            _output.AppendLine(line);
        }
    }

    internal static async Task<bool> AcceptsConnections(int port)
    {
        using var client = new TcpClient();
        try
        {
            await client.ConnectAsync(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private static readonly HashSet<int> HandedOutPorts = new();

    /// <summary>A free loopback port that no earlier call of this test run handed out (the system may offer one twice)</summary>
    internal static int FreeLoopbackPort()
    {
        lock (HandedOutPorts)
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                if (HandedOutPorts.Add(port))
                {
                    return port;
                }
            }
        }
    }
}
