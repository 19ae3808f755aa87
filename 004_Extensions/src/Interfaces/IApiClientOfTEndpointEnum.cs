namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Implemented by every <see cref="Classes.ApiClient{TEndpointEnum}"/>.
    /// Does not derive from <see cref="IApiClient"/>: an api client class must have exactly one interface derived from it.
    /// </summary>
    /// <typeparam name="TEndpointEnum">The enumeration of the endpoints of the api client</typeparam>
    public interface IApiClient<TEndpointEnum> where TEndpointEnum : Enum
    {
    }
}
