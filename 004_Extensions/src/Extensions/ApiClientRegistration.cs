/*
 * Keeps a static, process-wide map from an API client interface type to the exception type used
 * for user messages; registration is internal, and lookups are public and return null when nothing
 * is registered.
 */
using System;
using System.Collections.Generic;
using DALDANEX.ApiClient.Interfaces;

namespace DALDANEX.ApiClient.Extensions
{
	public static class ApiClientRegistration
	{
		private static readonly Dictionary<Type, Type> UserMessageFailureExceptionRepository = new Dictionary<Type, Type>();

		internal static void AddUserMessageExceptionType<TIApiClient, TUserMessageException>()
		{
			// Indexer assignment, so registering the same interface again replaces the earlier
			// exception type instead of throwing.
			UserMessageFailureExceptionRepository[typeof(TIApiClient)] = typeof(TUserMessageException);
		}

		internal static void AddUserMessageExceptionType(Type apiClientInterface, Type userMessageException)
			=> UserMessageFailureExceptionRepository[apiClientInterface] = userMessageException;

		public static Type UserMessageExceptionType<TIApiClient>()
			where TIApiClient : IApiClient =>
			UserMessageFailureExceptionRepository.TryGetValue(typeof(TIApiClient), out Type type) ? type : null;

		public static Type UserMessageExceptionType(Type apiClientInterface)
		{
			// Returns null early because a dictionary lookup with a null key would throw.
			if (apiClientInterface == null)
			{
				return null;
			}
			UserMessageFailureExceptionRepository.TryGetValue(apiClientInterface, out Type type);
			return type;
		}
	}
}
