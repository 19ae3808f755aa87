/*
 * Declares a fluent request builder. Each configuration method returns the builder, so calls
 * chain. WithObjectData and WithJsonData move the chain to an IObjectDataRequestAccessor, which
 * carries body data. GetAsync ends the chain: it sends a request to one member of the endpoint
 * enumeration and returns a RequestResponse.
 */
using DALDANEX.ApiClient.Classes;

namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Fluent builder of a request of an api client
    /// </summary>
    /// <typeparam name="TResponse">The expected response type</typeparam>
    /// <typeparam name="TEndpointEnum">The enumeration of the requested api client</typeparam>
    public interface IRequestAccessor<TResponse, TEndpointEnum> where TEndpointEnum : Enum
    {
        IRequestAccessor<TResponse, TEndpointEnum> OfApiClient(Classes.ApiClient apiClient);
        IRequestAccessor<TResponse, TEndpointEnum> ForClient(string clientName);
        IRequestAccessor<TResponse, TEndpointEnum> WithQueryParameter(string name, string? value);
        /// <summary>
        /// The function may return null, so a configured unauthorized result can be null.
        /// </summary>
        IRequestAccessor<TResponse, TEndpointEnum> OnNotAuthorized(Func<TResponse?> resultFunction);
        IRequestAccessor<TResponse, TEndpointEnum> WithHeaders(IDictionary<string, string?> headers);
        IRequestAccessor<TResponse, TEndpointEnum> WithUrlParameter(string name, string? value);
        IRequestAccessor<TResponse, TEndpointEnum> IncludeResponseContent();
        IRequestAccessor<TResponse, TEndpointEnum> IncludeModelWhenFailed();
        /// <summary>
        /// The timeout is nullable, so the call can be made without one.
        /// </summary>
        IRequestAccessor<TResponse, TEndpointEnum> WithRequestTimeout(int? milliseconds);
        IRequestAccessor<TResponse, TEndpointEnum> UseBaseUrl(string? url);
        IRequestAccessor<TResponse, TEndpointEnum> UseBasicAuthorization(string username, string password);
        IRequestAccessor<TResponse, TEndpointEnum> UseBearerAuthorization(string accessToken);
        IRequestAccessor<TResponse, TEndpointEnum> AsTrustedClient();
        /// <summary>
        /// After either of these calls, further chaining goes through IObjectDataRequestAccessor
        /// instead of this interface.
        /// </summary>
        IObjectDataRequestAccessor<TResponse, TEndpointEnum> WithObjectData(object data);
        IObjectDataRequestAccessor<TResponse, TEndpointEnum> WithJsonData(string data);
        /// <summary>
        /// The outcome is reported through the returned RequestResponse, in its Success,
        /// RequestStatusCode and ResponseModel.
        /// </summary>
        Task<RequestResponse<TResponse>> GetAsync(TEndpointEnum endpoint);
    }
}
