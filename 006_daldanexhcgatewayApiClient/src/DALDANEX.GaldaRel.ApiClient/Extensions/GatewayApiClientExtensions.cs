/*
 * Registers IGatewayApiClient through the shared UseApiClient helper and resolves it from a
 * provider; GetRequiredService throws if UseGatewayApiClient was never applied to the collection.
 */
using DALDANEX.ApiClient.Extensions;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.GaldaRel.ApiClient.Extensions;

public static class GatewayApiClientExtensions
{
    public static IServiceCollection UseGatewayApiClient(this IServiceCollection serviceCollection)
    {
        return serviceCollection.UseApiClient<IGatewayApiClient>();
    }

    public static IGatewayApiClient GatewayApiClient(this IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<IGatewayApiClient>();
    }
}
