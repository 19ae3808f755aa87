using System;
using System.Net;
using DALDANEX.ApiClient.Classes;

namespace DALDANEX.ApiClient.Extensions
{
	public static class RequestResponseExtensions
	{
		#region private methods

		/// <summary>
		/// Shared tail of the Result overloads. A 406 throws the exception type registered for the
		/// client interface, built with the response content as its only constructor argument. This
		/// happens even when a failedValue was given. With no registered type, or an instance that
		/// is no Exception, processing goes on.
		/// </summary>
		private static TOut ResponseValueWithResponseContent<TResponse, TOut>(
			RequestResponse<TResponse> response, TOut value)
		{
			var responseStatusCode = response.GetResponseStatusCode();
			if (responseStatusCode == HttpStatusCode.NotAcceptable)
			{
				var type = ApiClientRegistration.UserMessageExceptionType(response.GetRequestAccessor()
				                                                                   .ApiClientInterfaceType);
				if (type is not null && Activator.CreateInstance(type, response.GetResponseContent()) is Exception ex)
				{
					throw ex;
				}
			}
			// Enrichment writes into the returned object itself, so a failedValue from the caller
			// is changed in place. Null values and types not derived from ResponseContentModel
			// come back untouched.
			if (!response.ShouldIncludeResponseContent)
			{
				return value;
			}
			if (value is not ResponseContentModel responseContentObject)
			{
				return value;
			}
			responseContentObject.ResponseContent = response.GetResponseContent();
			responseContentObject.ResponseStatusCode = responseStatusCode;
			responseContentObject.FailedLogMessage = response.GetResponseFailedLogMessage();
			responseContentObject.Success = response.GetResponseSuccess();
			return value;
		}

		#endregion

		/// <summary>
		/// If success the function from propertySelector will be called, else the given failedValue (default if not provided) will be returned. 
		/// </summary>
		/// <param name="propertySelector">
		/// Function to get desired value.
		/// </param>
		/// <param name="failedValue">
		/// Value to be returned when failed. If not provided the default for TOut will be returned.
		/// </param>
		/// <typeparam name="TOut">
		/// Type of expected property.
		/// </typeparam>
		/// <typeparam name="TResponse">
		/// Type of expected response.
		/// </typeparam>
		/// <returns>
		/// Desired value.
		/// </returns>
		public static TOut Result<TOut, TResponse>(this RequestResponse<TResponse> response,
		                                           Func<TResponse, TOut> propertySelector, TOut failedValue = default)
		{
			// propertySelector runs only on success, and before the 406 check, so its exceptions
			// surface first.
			return ResponseValueWithResponseContent(response, response.Success
				                                                  ? propertySelector(response.ResponseModel)
				                                                  : failedValue);
		}

		/// <summary>
		/// If success the function from propertySelector will be called, else the given failedValue (default if not provided) will be returned. 
		/// </summary>
		/// <param name="propertySelector">
		/// Function to get desired value.
		/// </param>
		/// <param name="failedValue">
		/// Value to be returned when failed. If not provided the default for TOut will be returned.
		/// </param>
		/// <typeparam name="TOut">
		/// Type of expected property.
		/// </typeparam>
		/// <typeparam name="TResponse">
		/// Type of expected response.
		/// </typeparam>
		/// <returns>
		/// Desired value.
		/// </returns>
		public static TOut Result<TOut, TResponse>(this RequestResponse<TResponse> response,
		                                           Func<TResponse, TOut> propertySelector, out bool success,
		                                           TOut failedValue = default)
		{
			success = response.Success;
			return ResponseValueWithResponseContent(response, response.Success
				                                                  ? propertySelector(response.ResponseModel)
				                                                  : failedValue);
		}

		/// <summary>
		/// If success the response model is returned; else the given failedValue (default if not provided) will be returned.
		/// </summary>
		/// <param name="failedValue">
		/// Value to be returned when failed. If not provided the default for TResponse will be returned.
		/// </param>
		/// <typeparam name="TResponse">
		/// Type of expected response.
		/// </typeparam>
		/// <returns>
		/// Reponse model.
		/// </returns>
		public static TResponse Result<TResponse>(this RequestResponse<TResponse> response, TResponse failedValue = default)
		{
			// A configured result wins over both ResponseModel and failedValue.
			var result = response.HasConfiguredRequestResult(out var customResult) ? customResult : response.Success ? response.ResponseModel : failedValue;
			// Applies only to failures that ended with null. TResponse needs a public
			// parameterless constructor, or Activator throws.
			if (response.AlwaysReturnResponseModel && !response.Success && result == null)
			{
				result = Activator.CreateInstance<TResponse>();
			}
			return ResponseValueWithResponseContent(response, result);
		}

		/// <summary>
		/// Returns whether the request was successful.
		/// </summary>
		/// <returns>
		/// True if the request was successful.
		/// </returns>
		public static bool Result(this RequestResponse<NoContentResponse> response, NoContentResponse failedValue = null)
		{
			// Chosen over the generic overload for NoContentResponse. failedValue is ignored, and
			// the 406 check and content enrichment are skipped.
			return response.Success;
		}

		/// <summary>
		/// If success the response model is returned; else the given failedValue (default if not provided) will be returned.
		/// </summary>
		/// <param name="success">
		/// True if request was successful.
		/// </param>
		/// <param name="failedValue">
		/// Value to be returned when failed. If not provided the default for TResponse will be returned.
		/// </param>
		/// <typeparam name="TResponse">
		/// Type of expected response.
		/// </typeparam>
		/// <returns>
		/// Reponse model.
		/// </returns>
		public static TResponse Result<TResponse>(this RequestResponse<TResponse> response, out bool success,
		                                          TResponse failedValue = default)
		{
			// Unlike the overload without out, no configured result and no
			// AlwaysReturnResponseModel are applied.
			success = response.Success;
			return ResponseValueWithResponseContent(response, response.Success
				                                                  ? response.ResponseModel
				                                                  : failedValue);
		}
	}
}
