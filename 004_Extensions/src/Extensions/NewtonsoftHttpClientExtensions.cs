/*
 * Sends and receives JSON over HttpClient with Newtonsoft.Json: a GET that deserializes the
 * response body into T, and POST overloads for string and Uri targets that serialize a value as
 * UTF-8 application/json. Null settings means JsonConvert uses its default settings.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DALDANEX.ApiClient.Extensions
{
	public static class NewtonsoftHttpClientExtensions
	{
		/// <summary>
		/// Sends an HTTP GET request to the specified Uri as an asynchronous operation.
		/// </summary>
		/// <returns>
		/// The task object representing the deserialized response body. Throws an exception
		/// if the response status code does not indicate success.
		/// </returns>
		public static async Task<T> GetFromJsonAsync<T>(this HttpClient httpClient, string uri,
		                                                JsonSerializerSettings? settings = null,
		                                                CancellationToken cancellationToken = default)
		{
			var reseponse = await httpClient.GetAsync(uri, cancellationToken);
			// A non-success status throws HttpRequestException here, before the body is read, so
			// an error payload is never deserialized into T.
			reseponse.EnsureSuccessStatusCode();
			return JsonConvert.DeserializeObject<T>(await reseponse.Content.ReadAsStringAsync(cancellationToken), settings);
		}

		public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient httpClient, string uri,
		                                                            object value,
		                                                            JsonSerializerSettings? settings = null,
		                                                            CancellationToken cancellationToken = default)
		{
			// The response is returned without a status check, so callers must inspect success
			// themselves.
			var content = JsonConvert.SerializeObject(value, settings);
			return await httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/json"), cancellationToken);
		}

		public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient httpClient, Uri uri,
		                                                            object value,
		                                                            JsonSerializerSettings? settings = null,
		                                                            CancellationToken cancellationToken = default)
		{
			// Same as the string overload, for callers that already hold a Uri.
			var content = JsonConvert.SerializeObject(value, settings);
			return await httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/json"), cancellationToken);
		}
	}
}
