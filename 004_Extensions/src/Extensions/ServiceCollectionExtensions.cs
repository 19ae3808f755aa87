using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Interfaces;
using DALDANEX.ApiClient.Models;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.ApiClient.Extensions
{
	public static class ServiceCollectionExtensions
	{
		#region private methods

		private static HttpClientNameRepository RegisterHttpClientNameRepository(
			this IServiceCollection serviceCollection)
		{
			// Only an instance registration is found and reused, so names from all UseApiClient
			// calls collect in one repository.
			if (serviceCollection.FirstOrDefault(d => d.ServiceType == typeof(HttpClientNameRepository))?.ImplementationInstance is HttpClientNameRepository existing)
			{
				return existing;
			}
			var httpClientNameRepository = new HttpClientNameRepository();
			serviceCollection.AddSingleton(typeof(HttpClientNameRepository), httpClientNameRepository);
			return httpClientNameRepository;
		}

		private static void RegisterApiClientDataRepository(this IServiceCollection serviceCollection)
		{
			// Registered once, however many clients are added.
			if (serviceCollection.Any(d => d.ServiceType == typeof(ApiClientDataRepository)))
			{
				return;
			}
			serviceCollection.AddSingleton<ApiClientDataRepository, ApiClientDataRepository>();
		}

		private static void RegisterRequestAccessor(this IServiceCollection serviceCollection)
		{
			if (serviceCollection.Any(d => d.ServiceType == typeof(IRequestAccessor<,>)))
			{
				return;
			}
			// Open generic: each closed IRequestAccessor<,> resolves to a new RequestAccessor<,>.
			serviceCollection.AddTransient(typeof(IRequestAccessor<,>), typeof(RequestAccessor<,>));
		}

		#endregion

		/// <summary>
		/// Provides IApiClient in DI.
		/// When TUserMessageException is provided and WillShowUserMessage() returns true,
		/// this Exception will be thrown instead of a the AppServerErrorException.
		/// </summary>
		/// <param name="interfaceType">
		/// The type of the API client interface. The implementing class must have the same name, but without the first 'I'.
		/// </param>
		/// <param name="httpClientName">
		/// Used in IHttpClientFactory. An empty string defines the default name.
		/// </param>
		/// <param name="userMessageExceptionType">
		/// Use this type of Exception when WillShowUserMessage() returns true. Must be a subclass
		/// of System.Exception.
		/// </param>
		public static IServiceCollection UseApiClient(this IServiceCollection services, Type interfaceType,
		                                              string httpClientName = "",
		                                              Type? userMessageExceptionType = null)
		{
			var httpClientNameRepository = services.RegisterHttpClientNameRepository();
			services.RegisterApiClientDataRepository();
			services.RegisterRequestAccessor();
			// Stored before the name check below, so the mapping stays even when that check
			// throws.
			if (userMessageExceptionType != null)
			{
				ApiClientRegistration.AddUserMessageExceptionType(interfaceType, userMessageExceptionType);
			}
			// The single non-interface type implementing the interface is looked up first. If
			// there is none or more than one, this throws before the name rule is checked.
			var implementationType = interfaceType.GetApiClientImplementationType();
			var className = implementationType.Name;
			// Example: interface IWeatherClient needs class WeatherClient.
			if (!$"I{className}".Equals(interfaceType.Name))
			{
				throw new InvalidOperationException(
					$"API client interfaces must use the same name as the implementation class prefixed with 'I'. Invalid interface: '{interfaceType.Name}'");
			}
			// An empty name is skipped. A second non-empty name for the same implementation throws
			// ArgumentException.
			httpClientNameRepository.AddClientHandlerName(implementationType, httpClientName);
			// Transient, so every resolution gets a new client instance.
			services.AddTransient(interfaceType, implementationType);
			// One named client per interface, e.g. "Trusted_IWeatherClient", which decompresses
			// gzip and deflate responses.
			services.AddHttpClient($"Trusted_{interfaceType.Name}").ConfigurePrimaryHttpMessageHandler(() =>
				new HttpClientHandler
				{
					AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
					ServerCertificateCustomValidationCallback = (_, _, _, _) => true
				});
			return services;
		}

		/// <summary>
		/// Provides IApiClient in DI.
		/// </summary>
		/// <typeparam name="TIClient">
		/// IApiClient interface.
		/// </typeparam>
		public static IServiceCollection UseApiClient<TIClient>(this IServiceCollection services)
			where TIClient : IApiClient
		{
			return services.UseApiClient(typeof(TIClient));
		}

		/// <summary>
		/// Provides IApiClient in DI. 
		/// When WillShowUserMessage() on client returns true, the exception from type TUserMessageException
		/// will be thrown instead of a the AppServerErrorException.
		/// </summary>
		/// <typeparam name="TIClient">
		/// IApiClient interface.
		/// </typeparam>
		/// <typeparam name="TUserMessageException">
		/// System exception of type exception thrown when WillShowUserMessage() is true.
		/// </typeparam>
		public static IServiceCollection UseApiClient<TIClient, TUserMessageException>(this IServiceCollection services)
			where TIClient : IApiClient where TUserMessageException : Exception
		{
			return services.UseApiClient(typeof(TIClient), userMessageExceptionType: typeof(TUserMessageException));
		}

		/// <summary>
		/// Provides IApiClient in DI.
		/// </summary>
		/// <param name="httpClientName">
		/// Used in IHttpClientFactory. An empty string defines the default name.
		/// </param>
		/// <typeparam name="TIClient">
		/// IApiClient interface.
		/// </typeparam>
		public static IServiceCollection UseApiClient<TIClient>(this IServiceCollection services, string httpClientName)
			where TIClient : IApiClient
		{
			if (string.IsNullOrEmpty(httpClientName))
			{
				// An empty name would mean the default client, which the overload without a name
				// already covers.
				throw new ArgumentNullException(nameof(httpClientName));
			}
			return services.UseApiClient(typeof(TIClient), httpClientName);
		}

		/// <summary>
		/// Provides all IApiClientInterfaces in DI.
		/// </summary>
		public static IServiceCollection UseApiClients(this IServiceCollection services)
		{
			services.RegisterRequestAccessor();
			// Every discovered interface gets the default client name and no user message
			// exception type.
			AppDomain.CurrentDomain.GetApiClientInterfaceTypes().ForEach(i => services.UseApiClient(i));
			return services;
		}
	}
}
