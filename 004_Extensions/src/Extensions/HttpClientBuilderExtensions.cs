using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.ApiClient.Extensions
{
	public static class HttpClientBuilderExtensions
	{
		/// <summary>
		/// Allows continuing the SSL Handshake by ignoring all SslPolicyErrors in the ServerCertificateCustomValidationCallback.
		/// </summary>
		public static IHttpClientBuilder IgnoreSslCertificate(this IHttpClientBuilder builder) =>
			builder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
			{
				ServerCertificateCustomValidationCallback = (_, _, _, _) => true
			});
	}
}
