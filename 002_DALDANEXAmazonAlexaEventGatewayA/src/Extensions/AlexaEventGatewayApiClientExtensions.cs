/*
 * Dependency injection helpers. One registers the event gateway API client through UseApiClient
 * and returns the same collection for chaining. The other resolves the token manager from a
 * provider and throws if it is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.ApiClient.Extensions;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Extensions;

public static class AlexaEventGatewayApiClientExtensions
{
    public static IServiceCollection AddAlexaEventGatewayApiClient(this IServiceCollection serviceCollection)
    {
        serviceCollection.UseApiClient<IAlexaEventGatewayApiClient>();

        return serviceCollection;
    }

    public static IAlexaEventgatewayAccessTokenManager AlexaEventgatewayAccessTokenManager(this IServiceProvider provider) => provider.GetRequiredService<IAlexaEventgatewayAccessTokenManager>();
}
