using DALDANEX.ApiClient.Classes;

namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Request with xml data as content
    /// </summary>
    public interface IXmlDataRequestAccessor<TResponse, TEndpointEnum> where TEndpointEnum : Enum
    {
        /// <summary>
        /// Executes a POST request
        /// </summary>
        Task<RequestResponse<TResponse>> PostAsync(TEndpointEnum endpoint);
    }
}
