using DALDANEX.ApiClient.Classes;

namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Request with an object or json string as content
    /// </summary>
    public interface IObjectDataRequestAccessor<TResponse, TEndpointEnum> where TEndpointEnum : Enum
    {
        /// <summary>
        /// Executes a POST request
        /// </summary>
        Task<RequestResponse<TResponse>> PostAsync(TEndpointEnum endpoint);
    }
}
