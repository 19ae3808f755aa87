/*
 * RouterGateway starts the program in router mode with the OpenVPN server source address
 * 127.0.0.4. On dispose it stops the program and removes the test user's client folder.
 * RouterModeTests checks ping and the client lifecycle. The OpenVPN admin connects the user, and
 * the "server" calls UpdateOpenVpnClients and UpdateClients from the allowed address. The test
 * then waits for backend records, reported states and the CCU callback registration, and reverses
 * them by disconnecting.
 */
using System.Net;
using System.Net.Sockets;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using GaldaRel.Tests.Support;
using Xunit;

namespace GaldaRel.Tests.Router;

/// <summary>
/// The program in router mode; the OpenVPN server's requests are allowed from 127.0.0.4.
/// </summary>
public sealed class RouterGateway : IAsyncLifetime
{
    /// <summary>
    /// This is a loopback address, so SourceClient can bind its socket to it on the test machine.
    /// </summary>
    public const string SourceAddress = "127.0.0.4";

    public GaldaRelHostFixture Host { get; } = new(new() { ["GatewayMode"] = "Router", ["Router:OpenVpnServerSourceAddress"] = SourceAddress });

    public Task InitializeAsync() => Host.InitializeAsync();

    /// <summary>
    /// The program is stopped first. Then the user's client folder is removed, and ConnectedClients
    /// itself only if empty, so entries of other users stay.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Host.DisposeAsync();
        var clients = Path.Combine(AppContext.BaseDirectory, "ConnectedClients");
        if (Directory.Exists(Path.Combine(clients, RouterModeTests.Username)))
        {
            Directory.Delete(Path.Combine(clients, RouterModeTests.Username), recursive: true);
        }

        if (Directory.Exists(clients) && !Directory.EnumerateFileSystemEntries(clients).Any())
        {
            Directory.Delete(clients);
        }
    }
}

[Collection(SystemCollection.Name)]
public class RouterModeTests(SystemFixture system, RouterGateway router) : IClassFixture<RouterGateway>
{
    internal const string Username = "router-client@galdarel.local";

    [Fact]
    public async Task RouterAnswersPing()
    {
        using var response = await router.Host.Main.GetAsync("/State/Ping");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task ClientsOfTheOpenVpnInventoryAreInitializedWhenConnectedAndRemovedWhenDisconnected()
    {
        var standIns = system.StandIns;
        // Waits for any initial VPN client inventory record before the client is connected.
        await standIns.BackendRecordsAsync("InitialVpnClientInventory", _ => true);
        using var openVpn = new HttpClient { BaseAddress = new Uri(standIns.Url("OpenVpnAdmin")) };
        using var openVpnServer = SourceClient(RouterGateway.SourceAddress, router.Host.MainPort);

        (await openVpn.PostAsync($"/standin/clients/connect?username={Username}&virtualIpAddress={standIns.CcuHost}", null)).EnsureSuccessStatusCode();
        (await openVpnServer.GetAsync("/Homematic/UpdateOpenVpnClients")).EnsureSuccessStatusCode();
        // The inventory must list the user with state Connecting before UpdateClients runs.
        await standIns.BackendRecordsAsync("InitialOpenVpnClientInventory", body => StandInsFixture.Names(body, Username, "State", (int)VpnClientState.Connecting));
        (await openVpnServer.GetAsync("/Homematic/UpdateClients")).EnsureSuccessStatusCode();

        // After UpdateClients, the user must reach Available and become Connected in the
        // inventory, its configuration must be requested, and its BidCos-RF callback must be
        // registered on the CCU.
        await standIns.StateReportedAsync(Username, HomematicStatusEnum.Available);
        await standIns.BackendRecordsAsync("UpdateVpnClientInventory", body => StandInsFixture.Names(body, Username, "State", (int)VpnClientState.Connected));
        await standIns.BackendRecordsAsync("ClientConfiguration", body => (string?)body == Username);
        Assert.Contains(standIns.Ccu.Callbacks["BidCos-RF"].Values, id => id.Contains(Username));

        (await openVpn.PostAsync($"/standin/clients/disconnect?username={Username}", null)).EnsureSuccessStatusCode();
        (await openVpnServer.GetAsync("/Homematic/UpdateClients")).EnsureSuccessStatusCode();

        await standIns.StateReportedAsync(Username, HomematicStatusEnum.Disconnected);
        // Polls up to 40 times at 250 ms, about 10 seconds, until the user's callback is gone from
        // the CCU.
        for (var i = 0; i < 40 && standIns.Ccu.Callbacks["BidCos-RF"].Values.Any(id => id.Contains(Username)); i++)
        {
            await Task.Delay(250);
        }

        Assert.DoesNotContain(standIns.Ccu.Callbacks["BidCos-RF"].Values, id => id.Contains(Username));
        Assert.False(File.Exists(Path.Combine(AppContext.BaseDirectory, "ConnectedClients", Username, "appsettings.json")));
        // No initial OpenVPN inventory record may have been an empty array.
        Assert.DoesNotContain(await standIns.BackendRecordsAsync("InitialOpenVpnClientInventory", _ => true), body => body.AsArray().Count == 0);
    }

    /// <summary>
    /// A client of the program's main port whose requests come from the given loopback address.
    /// </summary>
    private static HttpClient SourceClient(string sourceAddress, int port) => new(new SocketsHttpHandler
    {
        SslOptions = { RemoteCertificateValidationCallback = (_, _, _, _) => true },
        ConnectCallback = async (context, cancellationToken) =>
        {
            // The IPv4 socket is bound to the source address with port 0, any free port, so the
            // program sees that address as the remote one. It then connects to the endpoint of the
            // request.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Parse(sourceAddress), 0));
            await socket.ConnectAsync(context.DnsEndPoint, cancellationToken);
            // The stream owns the socket, so disposing the stream closes the socket too.
            return new NetworkStream(socket, ownsSocket: true);
        }
    })
    {
        BaseAddress = new Uri($"https://127.0.0.1:{port}")
    };
}
