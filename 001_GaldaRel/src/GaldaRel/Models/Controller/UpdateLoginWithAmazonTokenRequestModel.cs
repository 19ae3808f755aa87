/*
 * Carries a user name, access and refresh tokens, a client id and secret, the access-token expiry
 * time, and a nullable ConnectedAccountId that stays null when not given.
 */
namespace GaldaRel.Models.Controller
{
    public class UpdateLoginWithAmazonTokenRequestModel
    {
        public string Username { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public DateTime AccessTokenExpires { get; set; }

        public int? ConnectedAccountId { get; set; }
    }
}
