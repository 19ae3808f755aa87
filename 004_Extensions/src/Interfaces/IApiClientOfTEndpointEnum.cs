using DALDANEX.ApiClient.Enumerations;

namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Public members of every <see cref="Classes.ApiClient{TEndpointEnum}"/>.
    /// Does not derive from <see cref="IApiClient"/>: an api client class must have exactly one interface derived from it.
    /// </summary>
    /// <typeparam name="TEndpointEnum">The enumeration of the endpoints of the api client</typeparam>
    public interface IApiClient<TEndpointEnum> where TEndpointEnum : Enum
    {
        /// <summary>
        /// Replaces all updatable endpoint authorizations of the given type
        /// </summary>
        void UpdateAuthorizations(AuthorizationType authorizationType, string username, string password, string accessToken);

        /// <summary>
        /// Replaces the updatable authorization of the given type of one endpoint
        /// </summary>
        void UpdateAuthorization(Enum endpoint, AuthorizationType authorizationType, string username, string password, string accessToken);
    }
}
