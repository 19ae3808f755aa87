using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;

/// <summary>
/// Holds the Alexa Event Gateway access tokens of the users and their connected accounts.
/// </summary>
public interface IAlexaEventgatewayAccessTokenManager
{
    void UpdateToken(HConnectAlexaEventgatewayAccessToken accessToken);

    bool IsAccountKnownToHaveNoToken(string username, int? connectedAccountId);

    IEnumerable<int> ConnectedAccountIds(string username);

    bool TryGetEventGatewayAccessToken(string username, int? connectedAccountId, out AlexaEventgatewayAccessToken accessToken, out TokenFailure tokenFailure);
}
