/*
 * Maps an API client implementation type to the name of the HttpClient it should use; empty names
 * are skipped, so UseNamedClient returns false for those types.
 */
using System;
using System.Collections.Generic;

namespace DALDANEX.ApiClient.Models
{
	public class HttpClientNameRepository
	{
		private Dictionary<Type, string> HttpClientNames { get; } = new Dictionary<Type, string>();

		public void AddClientHandlerName(Type clientImplementationType, string clientName)
		{
			if (string.IsNullOrEmpty(clientName))
			{
				return;
			}
			// Add throws if the same implementation type is registered twice with a name.
			HttpClientNames.Add(clientImplementationType, clientName);
		}

		public bool UseNamedClient(Type clientImplementationType, out string clientName) =>
			HttpClientNames.TryGetValue(clientImplementationType, out clientName);
	}
}
