// Stands in for the OpenVPN admin service (a server beside the OpenVPN server of the router: its client inventory, easy-rsa
// certificates and client profiles), on the loopback endpoint of the settings StandIns:OpenVpnAdmin:Address and Port, with the
// routes of the gateway's OpenVPN admin client (settings ApiClients:OpenVpnAdminApiClient). Everything is kept in memory.
// Every route under /api needs "Authorization: Bearer <Token>", else it answers 401.
// - GET api/inventory/initial: the clients connected now (and forgets the changes so far); api/inventory/changed: the state
//   changes since the last inventory; api/inventory/total: every client known, with its last state.
//   Items {Username, VirtualIpAddress, StateChange 0 Connecting/1 Reconnecting/2 Connected/3 Disconnected};
// - POST api/certificates/client/generate and api/certificates/openvpnconnect/generate {Username, EmailAddress, City, Province,
//   Country, Organization, OrganizationalUnit}: issues a certificate of the stand-in's CA for the user (one client certificate per
//   user; each OpenVPN Connect generate adds a profile); POST api/certificates/client/retrieve, openvpnconnect/retrieve {Username}:
//   the OpenVPN profile(s) with CA, certificate and key; POST api/certificates/openvpnconnect/revoke {Username}: revokes the
//   user's OpenVPN Connect profiles. Results {Success, StandardOutput, ErrorOutput, ErrorMessage, ExceptionMessage, Failure,
//   CommonName, ClientConfiguration, ClientConfigurations};
// - GET api/clients/state?username: {Username, Connected, VirtualIpAddress, Failure};
// - POST /standin/clients/connect?username=..&virtualIpAddress=127.0.0.2 and /standin/clients/disconnect?username=..: a client
//   connects (the address is its CCU's VPN address) or disconnects, as tests need it; the change joins the changed inventory.

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace HostStandIns.OpenVpnAdmin;

/// <summary>
/// The OpenVPN admin stand-in: its settings, client inventory, certificates and routes.
/// </summary>
public sealed class OpenVpnAdminStandIn(IConfiguration settings) : LoopbackStandIn(settings)
{
    private readonly object _lock = new();

    private readonly Dictionary<string, ClientState> _clients = new(StringComparer.OrdinalIgnoreCase);

    private readonly List<ClientState> _changes = new();

    private readonly List<IssuedCertificate> _certificates = new();

    private readonly Lazy<X509Certificate2> _ca = new(() =>
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=GaldaRel OpenVPN stand-in CA", key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
    });

    /// <summary>
    /// The bearer token the API requires (the gateway's setting ApiClients:OpenVpnAdminApiClient:Authorization:Bearer).
    /// </summary>
    private const string Token = "openvpn-admin-standin-token";

    /// <summary>
    /// The OpenVPN server ("host port") the profiles connect to.
    /// </summary>
    private const string Remote = "127.0.0.1 1194";

    public override void Map(WebApplication app)
    {
        var api = app.MapGroup("/api").RequireLocalEndpoint(Endpoint).AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization.ToString() == $"Bearer {Token}" ? await next(context) : Results.Unauthorized());

        api.MapGet("/inventory/initial", () => Inventory(() =>
        {
            _changes.Clear();
            return _clients.Values.Where(c => c.StateChange != StateChange.Disconnected).ToList();
        }));
        api.MapGet("/inventory/changed", () => Inventory(() =>
        {
            var changes = _changes.ToList();
            _changes.Clear();
            return changes;
        }));
        api.MapGet("/inventory/total", () => Inventory(() => _clients.Values.ToList()));

        api.MapPost("/certificates/client/generate", (CertificateRequestModel model) => Generate(model, openVpnConnect: false));
        api.MapPost("/certificates/openvpnconnect/generate", (CertificateRequestModel model) => Generate(model, openVpnConnect: true));
        api.MapPost("/certificates/client/retrieve", (CertificateRequestModel model) => Retrieve(model.Username, openVpnConnect: false));
        api.MapPost("/certificates/openvpnconnect/retrieve", (CertificateRequestModel model) => Retrieve(model.Username, openVpnConnect: true));
        api.MapPost("/certificates/openvpnconnect/revoke", (CertificateRequestModel model) => Revoke(model.Username));

        api.MapGet("/clients/state", (string? username) =>
        {
            lock (_lock)
            {
                var connected = _clients.TryGetValue(username ?? "", out var client) && client.StateChange == StateChange.Connected;
                return Results.Json(new
                {
                    Username = username,
                    Connected = connected,
                    VirtualIpAddress = client?.VirtualIpAddress,
                    Failure = connected ? null : $"The VPN client '{username}' is not connected"
                });
            }
        });

        app.MapPost("/standin/clients/connect", (string username, string virtualIpAddress) => Change(username, virtualIpAddress, StateChange.Connected))
           .RequireLocalEndpoint(Endpoint);
        app.MapPost("/standin/clients/disconnect", (string username) => Change(username, null, StateChange.Disconnected))
           .RequireLocalEndpoint(Endpoint);
    }

    private IResult Inventory(Func<List<ClientState>> select)
    {
        lock (_lock)
        {
            return Results.Json(select());
        }
    }

    private IResult Change(string username, string? virtualIpAddress, StateChange stateChange)
    {
        lock (_lock)
        {
            if (!_clients.TryGetValue(username, out var client) && virtualIpAddress == null)
            {
                return Results.NotFound();
            }

            client = new ClientState(username, virtualIpAddress ?? client!.VirtualIpAddress, stateChange);
            _clients[username] = client;
            _changes.Add(client);
            return Results.Ok(client);
        }
    }

    private IResult Generate(CertificateRequestModel model, bool openVpnConnect)
    {
        lock (_lock)
        {
            var issued = _certificates.Where(c => c.Username.Equals(model.Username, StringComparison.OrdinalIgnoreCase) && c.OpenVpnConnect == openVpnConnect).ToList();
            if (string.IsNullOrWhiteSpace(model.Username) || (!openVpnConnect && issued.Any(c => !c.Revoked)))
            {
                var failure = string.IsNullOrWhiteSpace(model.Username) ? "No username given" : $"A client certificate of '{model.Username}' exists already";
                return Result(false, errorOutput: failure, failure: failure);
            }

            var commonName = openVpnConnect ? $"{model.Username}_{issued.Count + 1}" : model.Username;
            try
            {
                _certificates.Add(Issue(commonName, model, openVpnConnect));
            }
            catch (Exception e) when (e is ArgumentException or CryptographicException)
            {
                return Result(false, errorOutput: e.Message, failure: $"The certificate of '{commonName}' could not be generated");
            }

            return Result(true, standardOutput: $"Certificate '{commonName}' generated");
        }
    }

    private IResult Retrieve(string? username, bool openVpnConnect)
    {
        lock (_lock)
        {
            var profiles = _certificates.Where(c => c.Username.Equals(username ?? "", StringComparison.OrdinalIgnoreCase) && c.OpenVpnConnect == openVpnConnect && !c.Revoked)
                                        .Select(c => new { Success = true, c.CommonName, ClientConfiguration = c.Profile })
                                        .ToList();
            if (profiles.Count == 0)
            {
                return Result(false, errorOutput: $"No certificate of '{username}'", failure: $"No certificate of '{username}'");
            }

            return Results.Json(new
            {
                Success = true,
                StandardOutput = $"{profiles.Count} profile(s) of '{username}'",
                profiles[0].CommonName,
                profiles[0].ClientConfiguration,
                ClientConfigurations = profiles
            });
        }
    }

    private IResult Revoke(string? username)
    {
        lock (_lock)
        {
            var revoked = _certificates.Where(c => c.Username.Equals(username ?? "", StringComparison.OrdinalIgnoreCase) && c.OpenVpnConnect && !c.Revoked).ToList();
            revoked.ForEach(c => c.Revoked = true);
            return revoked.Count == 0
                ? Result(false, errorOutput: $"No OpenVPN Connect certificate of '{username}'", failure: $"No OpenVPN Connect certificate of '{username}'")
                : Result(true, standardOutput: $"Revoked: {string.Join(", ", revoked.Select(c => c.CommonName))}");
        }
    }

    /// <summary>
    /// Issues a certificate of the stand-in's CA and writes the OpenVPN profile with it.
    /// </summary>
    private IssuedCertificate Issue(string commonName, CertificateRequestModel model, bool openVpnConnect)
    {
        var name = new X500DistinguishedNameBuilder();
        name.AddCommonName(commonName);
        if (!string.IsNullOrEmpty(model.Country)) name.AddCountryOrRegion(model.Country);
        if (!string.IsNullOrEmpty(model.Province)) name.AddStateOrProvinceName(model.Province);
        if (!string.IsNullOrEmpty(model.City)) name.AddLocalityName(model.City);
        if (!string.IsNullOrEmpty(model.Organization)) name.AddOrganizationName(model.Organization);
        if (!string.IsNullOrEmpty(model.OrganizationalUnit)) name.AddOrganizationalUnitName(model.OrganizationalUnit);
        if (!string.IsNullOrEmpty(model.EmailAddress)) name.AddEmailAddress(model.EmailAddress);

        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(name.Build(), key, HashAlgorithmName.SHA256);
        using var certificate = request.Create(_ca.Value, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2), RandomNumberGenerator.GetBytes(8));

        var profile = new StringBuilder()
                      .AppendLine("client").AppendLine("dev tun").AppendLine("proto udp").AppendLine($"remote {Remote}").AppendLine("nobind")
                      .AppendLine("<ca>").Append(_ca.Value.ExportCertificatePem()).AppendLine().AppendLine("</ca>")
                      .AppendLine("<cert>").Append(certificate.ExportCertificatePem()).AppendLine().AppendLine("</cert>")
                      .AppendLine("<key>").Append(key.ExportPkcs8PrivateKeyPem()).AppendLine().AppendLine("</key>")
                      .ToString();

        return new IssuedCertificate(model.Username!, commonName, openVpnConnect, profile);
    }

    private static IResult Result(bool success, string standardOutput = "", string errorOutput = "", string? failure = null)
        => Results.Json(new { Success = success, StandardOutput = standardOutput, ErrorOutput = errorOutput, ErrorMessage = success ? null : errorOutput, Failure = failure });

    /// <summary>
    /// The change of the connection state of a client (the numbers the gateway's OpenVpnClientStateChange has).
    /// </summary>
    public enum StateChange
    {
        Connecting,
        Reconnecting,
        Connected,
        Disconnected
    }

    /// <summary>
    /// A client of the inventory with its last state change.
    /// </summary>
    public sealed record ClientState(string Username, string VirtualIpAddress, StateChange StateChange);

    /// <summary>
    /// The body of the certificate routes.
    /// </summary>
    public sealed record CertificateRequestModel(string? Username, string? EmailAddress, string? City, string? Province, string? Country,
        string? Organization, string? OrganizationalUnit);

    private sealed record IssuedCertificate(string Username, string CommonName, bool OpenVpnConnect, string Profile)
    {
        public bool Revoked { get; set; }
    }
}
