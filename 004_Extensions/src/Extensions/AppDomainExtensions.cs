/*
 * Scans the assemblies loaded in an AppDomain, skipping framework and logging-library assemblies
 * by name, to find the API client interfaces implemented by concrete subclasses of
 * Classes.ApiClient; each such class is reduced to its one interface that extends IApiClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.ApiClient.Extensions
{
	public static class AppDomainExtensions
	{
		private static bool IsFilteredAssembly(string assemblyName)
		{
			// Assemblies without a name are treated as filtered out.
			if (string.IsNullOrEmpty(assemblyName))
			{
				return true;
			}
			return assemblyName.StartsWith("System.") || assemblyName.StartsWith("Microsoft.")
			                                          || assemblyName.StartsWith("Serilog.")
			                                          || assemblyName.Equals("Serilog")
			                                          || assemblyName.Equals("netstandard");
		}

		public static IEnumerable<Assembly> FilteredApplicationAssemblies(this AppDomain appDomain) =>
			appDomain.GetAssemblies().Where(a => !IsFilteredAssembly(a.GetName().Name));

		/// <summary>
		/// A class that implements only IApiClient itself yields null and is dropped by the last
		/// Where; a class with two IApiClient-derived interfaces makes SingleOrDefault throw.
		/// </summary>
		public static List<Type> GetApiClientInterfaceTypes(this AppDomain appDomain) =>
			typeof(Classes.ApiClient).GetTypesDerivedOf(appDomain.FilteredApplicationAssemblies())
			         .Where(pit => pit.HasInterfaceDerivedFromBaseInterface<IApiClient>()).ToList().Select(t =>
				         t.GetInterfaces().SingleOrDefault(i => i != typeof(IApiClient) &&
				                                                typeof(IApiClient).IsAssignableFrom(i))).Where(i =>
					         i != null).ToList();
	}
}
