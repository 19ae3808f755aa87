using System;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models
{
    /// <summary>
    /// Keeps an access token with its refresh token, expiry time and the client credentials needed
    /// to renew it.
    /// </summary>
    public class AlexaEventgatewayAccessToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime AccessTokenExpires { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
