using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Homematic.Api;

/// <summary>
/// Registers the HTTP client the gateway talks to the CCUs with.
/// </summary>
public static class TrustedCcuServiceCollectionExtensions
{
    /// <summary>
    /// Registers the HTTP client "TrustedCCU" for the requests to a CCU (XML-API, Rega): like the API clients' <c>Trusted_*</c> clients
    /// it accepts the CCU's own (self-signed) certificate and decompresses the answers.
    /// </summary>
    /// <param name="services">The services.</param>
    /// <returns>The services.</returns>
    public static IServiceCollection AddTrustedCcuHttpClient(this IServiceCollection services)
    {
        // The name "TrustedCCU" must match the name used when the client is requested from
        // IHttpClientFactory. Otherwise a default client without this handler is returned.
        services.AddHttpClient("TrustedCCU").ConfigurePrimaryHttpMessageHandler(() =>
            new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ServerCertificateCustomValidationCallback = (_, _, _, _) => true
            });
        return services;
    }
}
