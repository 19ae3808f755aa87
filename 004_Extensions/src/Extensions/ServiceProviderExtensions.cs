using System;
using DALDANEX.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.ApiClient.Extensions
{
	public static class ServiceProviderExtensions
	{
		/// <summary>
		/// Get API client.
		/// </summary>
		/// <param name="serviceProvider">
		/// ServiceProvider where this extension method should be applied to.
		/// </param>
		/// <typeparam name="TIClient">
		/// Type of desired api client.
		/// </typeparam>
		/// <returns>
		/// API client of type TIClient
		/// </returns>
		public static TIClient ApiClient<TIClient>(this IServiceProvider serviceProvider)
			where TIClient : IApiClient
		{
			var message = $"Unable to instanciate api client of type '{typeof(TIClient).Name}'";
			// GetService returns null for an unregistered type. That is turned into an exception,
			// so callers never get null.
			var client = serviceProvider.GetService<TIClient>();
			if (client == null)
			{
				throw new InvalidOperationException($"{message}. Did you registered this client with ServiceCollection.UseApiClient<{typeof(TIClient)}> in ConfigureServices?");
			}
			return client;
		}
	}
}
