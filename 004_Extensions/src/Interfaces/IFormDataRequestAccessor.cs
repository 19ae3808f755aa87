using DALDANEX.ApiClient.Classes;

namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Request with form data as content
    /// </summary>
    public interface IFormDataRequestAccessor<TResponse, TEndpointEnum> where TEndpointEnum : Enum
    {
        /// <summary>
        /// Executes a POST request
        /// </summary>
        Task<RequestResponse<TResponse>> PostAsync(TEndpointEnum endpoint);
    }
}
