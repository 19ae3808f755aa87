/*
 * Registers the Homematic XML-API client and HTTP client support in dependency injection, and
 * later resolves the client from the built provider.
 */
using DALDANEX.Homematic.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DALDANEX.Homematic.ApiClient.Extensions;

public static class HomematicApiClientExtensions
{
    public static IServiceCollection AddHomematicApiClient(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddHttpClient();
        // TryAdd keeps an IHomematicApiClient that was registered earlier. Transient means each
        // resolution gets a new client.
        serviceCollection.TryAddTransient<IHomematicApiClient, HomematicApiClient>();

        return serviceCollection;
    }

    public static IHomematicApiClient HomematicApiClient(this IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<IHomematicApiClient>();
    }
}
