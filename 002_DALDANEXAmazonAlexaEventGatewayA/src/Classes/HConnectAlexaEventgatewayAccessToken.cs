using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

/// <summary>
/// An Alexa Event Gateway access token of a user and one of the user's connected accounts.
/// </summary>
public class HConnectAlexaEventgatewayAccessToken : AlexaEventgatewayAccessToken
{
    /// <summary>
    /// The user (event receiver) the token belongs to.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// The connected account (skill) of the user the token belongs to; null means the account 0.
    /// </summary>
    public int? ConnectedAccountId { get; set; }
}
