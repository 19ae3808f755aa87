/*
 * Holds one set of credentials, either an access token or a username and password, and works out
 * from which fields are filled whether they form bearer, basic, anonymous or invalid
 * authorization. The two factory methods build the usual shapes. The configuration reads the
 * Updatable flag when it swaps credentials at run time.
 */
using DALDANEX.ApiClient.Enumerations;

namespace DALDANEX.ApiClient.Classes
{
    public class ApiClientAuthorization
    {
        public static ApiClientAuthorization BearerAuthorization(string accessToken)
        {
            return new ApiClientAuthorization { AccessToken = accessToken };
        }

        public static ApiClientAuthorization BasicAuthorization(string username, string password)
        {
            return new ApiClientAuthorization { Username = username, Password = password };
        }

        public AuthorizationType AuthorizationType
        {
            // Order matters: a token mixed with a username or password is rejected first, then the
            // all-empty case, so the later checks see only one kind of credential.
            get
            {
                if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
                {
                    if (!string.IsNullOrEmpty(AccessToken))
                    {
                        return AuthorizationType.Invalid;
                    }
                }

                if (string.IsNullOrEmpty(AccessToken) && string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
                {
                    return AuthorizationType.Invalid;
                }

                if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
                {
                    // The match is ordinal and case-sensitive, so "Anonymous" wins even when a
                    // password is set, while "anonymous" falls through to Basic. A password with
                    // no username also yields Basic.
                    if (!string.IsNullOrEmpty(Username) && Username.Equals("Anonymous"))
                    {
                        return AuthorizationType.Anonymous;
                    }
                    return AuthorizationType.Basic;
                }
                if (!string.IsNullOrEmpty(AccessToken))
                {
                    return AuthorizationType.Bearer;
                }
                return AuthorizationType.Invalid;
            }
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public string AccessToken { get; set; }

        public bool Updatable { get; set; }
    }
}
