/*
 * Wraps the OpenVPN admin service's REST endpoints in typed methods; each sends one request
 * through the base class's ClientRequest and maps the outcome to a result object, or to null for a
 * failed inventory. The three inventory calls share InventoryAsync, the two certificate
 * generations share GenerateCertificateAsync, and the username-only commands share
 * UserCommandAsync. Failed results of the certificate calls are built by Failed from the request
 * outcome, so they carry the same fields as a result sent by the service.
 */
using DALDANEX.ApiClient.Classes;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Enumerations;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;

namespace DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Implementation;

/// <summary>
/// The REST client of the OpenVPN admin service. The paths of the endpoints, the base URL and the authorization come from
/// the settings <c>ApiClients:OpenVpnAdminApiClient</c>.
/// </summary>
internal class OpenVpnAdminApiClient : ApiClient<OpenVpnAdminApiEndpoint>, IOpenVpnAdminApiClient
{
    public OpenVpnAdminApiClient(IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
    }

    /// <inheritdoc />
    protected override LogConfiguration DefaultLogConfiguration() =>
        LogConfiguration.DefaultMinimal;

    /// <inheritdoc />
    public Task<List<OpenVpnClientState>?> InitialInventoryAsync() => InventoryAsync(OpenVpnAdminApiEndpoint.InitialInventory);

    /// <inheritdoc />
    public Task<List<OpenVpnClientState>?> ChangedInventoryAsync() => InventoryAsync(OpenVpnAdminApiEndpoint.ChangedInventory);

    /// <inheritdoc />
    public Task<List<OpenVpnClientState>?> TotalRemoteInventoryAsync() => InventoryAsync(OpenVpnAdminApiEndpoint.TotalRemoteInventory);

    /// <inheritdoc />
    public Task<GenerateClientCertificateResult> GenerateClientCertificateAsync(string username, string emailAddress, string city, string province, string country,
        string organization, string organizationalUnit)
        => GenerateCertificateAsync(OpenVpnAdminApiEndpoint.GenerateClientCertificate, username, emailAddress, city, province, country, organization, organizationalUnit);

    /// <inheritdoc />
    public Task<GenerateClientCertificateResult> GenerateOpenVpnConnectCertificateAsync(string username, string emailAddress, string city, string province, string country,
        string organization, string organizationalUnit)
        => GenerateCertificateAsync(OpenVpnAdminApiEndpoint.GenerateOpenVpnConnectCertificate, username, emailAddress, city, province, country, organization, organizationalUnit);

    /// <inheritdoc />
    public async Task<ClientStateModel> GetClientStateAsync(string username)
    {
        var response = await ClientRequest<ClientStateModel>()
                             .WithQueryParameter("username", username)
                             .GetAsync(OpenVpnAdminApiEndpoint.ClientState);

        // A failure or an empty body yields a state for the same username with Connected false and
        // the failure message, so this method returns no null.
        return response.Success && response.ResponseModel != null
            ? response.ResponseModel
            : new ClientStateModel { Username = username, Connected = false, Failure = response.FailureMessage ?? "The OpenVPN admin service sent no client state" };
    }

    /// <inheritdoc />
    public Task<RetrieveClientCertificateResult> RetrieveClientCertificateAsync(string username)
        => UserCommandAsync<RetrieveClientCertificateResult>(OpenVpnAdminApiEndpoint.RetrieveClientCertificate, username);

    /// <inheritdoc />
    public Task<RetrieveClientCertificateResult> RetrieveOpenVpnConnectCertificateAsync(string username)
        => UserCommandAsync<RetrieveClientCertificateResult>(OpenVpnAdminApiEndpoint.RetrieveOpenVpnConnectCertificate, username);

    /// <inheritdoc />
    public Task<RevokeOpenVpnClientResult> RevokeOpenVpnConnectClientAsync(string username)
        => UserCommandAsync<RevokeOpenVpnClientResult>(OpenVpnAdminApiEndpoint.RevokeOpenVpnConnectClient, username);

    /// <summary>
    /// Returns null when the request failed and an empty list when it succeeded without a body, so
    /// a caller can tell a failed query from an empty inventory.
    /// </summary>
    private async Task<List<OpenVpnClientState>?> InventoryAsync(OpenVpnAdminApiEndpoint endpoint)
    {
        // The inventory endpoints take no parameters; the endpoint value alone selects the path
        // from the settings.
        var response = await ClientRequest<List<OpenVpnClientState>>()
                             .GetAsync(endpoint);

        return response.Success ? response.ResponseModel ?? new List<OpenVpnClientState>() : null;
    }

    /// <summary>
    /// Posts the certificate subject fields as one JSON object; a failed request or a missing
    /// result model gives a failed result built by Failed.
    /// </summary>
    private async Task<GenerateClientCertificateResult> GenerateCertificateAsync(OpenVpnAdminApiEndpoint endpoint, string username, string emailAddress, string city,
        string province, string country, string organization, string organizationalUnit)
    {
        var response = await ClientRequest<GenerateClientCertificateResult>()
                             .WithObjectData(new
                             {
                                 Username = username,
                                 EmailAddress = emailAddress,
                                 City = city,
                                 Province = province,
                                 Country = country,
                                 Organization = organization,
                                 OrganizationalUnit = organizationalUnit
                             })
                             .PostAsync(endpoint);

        return response.Success && response.ResponseModel != null ? response.ResponseModel : Failed<GenerateClientCertificateResult>(response);
    }

    /// <summary>
    /// Shared by the commands that need only a username; the constraint lets Failed create an empty
    /// TResult and set its OpenVpnAdminResult fields.
    /// </summary>
    private async Task<TResult> UserCommandAsync<TResult>(OpenVpnAdminApiEndpoint endpoint, string username) where TResult : OpenVpnAdminResult, new()
    {
        var response = await ClientRequest<TResult>()
                             .WithObjectData(new { Username = username })
                             .PostAsync(endpoint);

        return response.Success && response.ResponseModel != null ? response.ResponseModel : Failed<TResult>(response);
    }

    /// <summary>
    /// Builds the result of a failed call: Success is false, ErrorMessage is the failure message or
    /// a fixed text when there is none, and ExceptionMessage is the message of the request
    /// exception, or null if none was recorded.
    /// </summary>
    private static TResult Failed<TResult>(RequestResponse<TResult> response) where TResult : OpenVpnAdminResult, new()
    {
        return new TResult
        {
            Success = false,
            ErrorMessage = response.FailureMessage ?? "The OpenVPN admin service sent no result",
            ExceptionMessage = response.RequestException?.Message
        };
    }
}
