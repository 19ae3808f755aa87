namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;

/// <summary>
/// Why no valid access token is available.
/// </summary>
public enum TokenFailure
{
    None,
    NotFound,
    Invalid,
    Expired
}
