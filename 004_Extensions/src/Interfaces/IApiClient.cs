namespace DALDANEX.ApiClient.Interfaces
{
    /// <summary>
    /// Marker interface for api clients. The interface of an api client derives from it and is named like
    /// the implementing class prefixed with 'I'.
    /// </summary>
    public interface IApiClient
    {
    }
}
