using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

/// <summary>
/// An Alexa Event Gateway access token of a user and one of the user's connected accounts.
/// </summary>
public class HConnectAlexaEventgatewayAccessToken : AlexaEventgatewayAccessToken
{
    public string Username { get; set; }

    public int? ConnectedAccountId { get; set; }
}
