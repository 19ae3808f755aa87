/*
 * Reflection helpers for finding API client types: listing subclasses of a base type across
 * application assemblies, testing whether a class implements an interface derived from a base
 * interface, and resolving the single concrete class behind an API client interface. Wrong input
 * types are reported as InvalidOperationException before any scanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.ApiClient.Extensions
{
	public static class TypeExtensions
	{
		/// <summary>
		/// With no assemblies given, the filtered assemblies of the current AppDomain are scanned;
		/// IsSubclassOf leaves out the base type itself.
		/// </summary>
		public static IEnumerable<Type> GetTypesDerivedOf(this Type baseType,
		                                                  IEnumerable<Assembly> assemblies = null) =>
			(assemblies ?? AppDomain.CurrentDomain.FilteredApplicationAssemblies())
		   .SelectMany(assembly => assembly.GetTypes()).Where(t => t.IsSubclassOf(baseType));

		public static bool HasInterfaceDerivedFromBaseInterface<TIBaseInterface>(this Type type)
		{
			var baseInterface = typeof(TIBaseInterface);
			if (!baseInterface.IsInterface)
			{
				throw new InvalidOperationException($"The given type <{baseInterface.Name}> is not an interface");
			}
			// Interfaces always give false; a class that implements the base interface directly
			// also counts, because IsAssignableFrom is true for the same type.
			return !type.IsInterface && type.GetInterfaces().Any(i => baseInterface.IsAssignableFrom(i));
		}

		public static Type GetApiClientImplementationType(this Type interfaceType)
		{
			if (!interfaceType.IsInterface)
			{
				throw new InvalidOperationException($"The given type <{interfaceType.Name}> is not an interface");
			}
			if (!typeof(IApiClient).IsAssignableFrom(interfaceType))
			{
				throw new InvalidOperationException($"The given type <{interfaceType.Name}> is not derived from IApiClient");
			}
			// SingleOrDefault throws when two non-interface types implement the interface, while
			// finding none leads to the explicit error below.
			var implementationType = AppDomain.CurrentDomain.FilteredApplicationAssemblies()
			                                  .SelectMany(s => s.GetTypes())
			                                  .SingleOrDefault(s =>
				                                                   interfaceType.IsAssignableFrom(s) &&
				                                                   !s.IsInterface);
			if (implementationType == null)
			{
				throw new InvalidOperationException($"There is no implementation type available which implements {interfaceType.Name}");
			}
			return implementationType;
		}
	}
}
