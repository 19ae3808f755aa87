/*
 * Writes one structured log entry for an HTTP response: method, URL, status code and reason, plus
 * optional request headers and body and response headers and body. LogMinimalSuccess picks the log
 * level and the parts to include, then hands off to Log, which filters by success and builds the
 * message text. Request and response bodies are read by blocking on ReadAsStringAsync.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace DALDANEX.ApiClient.Extensions
{
	public static class HttpResponseMessageExtensions
	{
		/// <summary>
		/// Always logs successfull responses and if enabled errors only.
		/// </summary>
		/// <param name="logLevel">
		/// The log level for successfull responses.
		/// </param>
		/// <param name="errorLogLevel">
		/// The log level for requests that return a non successful HttpStatusCode.
		/// </param>
		/// <param name="logErrors">
		/// Activates logging for non successful responses.
		/// </param>
		public static bool LogMinimalSuccess(this HttpResponseMessage response, ILogger? logger,
		                                     bool isSuccessStatusCode, LogLevel logLevel = LogLevel.Debug,
		                                     LogLevel errorLogLevel = LogLevel.Error, bool logErrors = true,
		                                     bool includeErrorRequestContent = true,
		                                     bool includeErrorRequestHeaders = true,
		                                     bool includeErrorResponseContent = true,
		                                     bool includeErrorResponseHeaders = true, bool trace = false)
		{
			// A successful response is logged at logLevel, and request and response details are
			// included only when trace is set.
			if (isSuccessStatusCode)
			{
				response.Log(logger, true, true, true, logLevel, trace, trace, trace, trace);
				return true;
			}
			// Returns false only for a failed response with error logging off; every call that
			// logs returns true.
			if (!logErrors) return false;
			response.Log(logger, false, false, true, errorLogLevel, includeErrorRequestContent, includeErrorRequestHeaders, includeErrorResponseContent, includeErrorResponseHeaders);
			return true;
		}

		public static void Log(this HttpResponseMessage response, ILogger? logger, bool isSuccessStatusCode,
		                       bool logSuccess = false, bool logFailed = true, LogLevel logLevel = LogLevel.Debug,
		                       bool includeRequestContent = true, bool includeRequestHeaders = true,
		                       bool includeResponseContent = true, bool includeResponseHeaders = true)
		{
			// These early exits keep successful responses silent unless logSuccess is set, and
			// failed ones silent unless logFailed is set.
			if (isSuccessStatusCode && !logSuccess)
			{
				return;
			}
			if (!isSuccessStatusCode && !logFailed)
			{
				return;
			}
			const string defaultUrl = "UNKNOWN";
			string url = defaultUrl, requestContent = "";
			var request = response.RequestMessage;
			// The method gets a trailing space so the template's '{Method}Request' reads, for
			// example, 'GET Request', and just 'Request' when the method is unknown.
			var method = request?.Method != null ? request.Method + " " : "";
			if (request != null)
			{
				var rContent = request.Content != null && includeRequestContent
					               ? Environment.NewLine + $"Request-Content: {request.Content.ReadAsStringAsync().GetAwaiter().GetResult()}"
					               : "";
				var rHeader = "";
				if (request.Headers.Any() && includeRequestHeaders)
				{
					var headers = request.Headers.Select(h => h.Key + " = [" + String.Join(",", h.Value) + "]");
					rHeader = "{ "+string.Join(", ", headers)+ "}";
					rHeader = Environment.NewLine + $"Request-Headers: {rHeader}";
				}
				// The URL stays UNKNOWN when the request has no URI; it also stays UNKNOWN when
				// there is no request at all.
				url = request.RequestUri?.ToString() ?? defaultUrl;
				// The extra leading newline is added only when headers or a body were captured, so
				// a bare entry stays on one line.
				requestContent = string.IsNullOrEmpty(rHeader) && string.IsNullOrEmpty(rContent)
					                 ? ""
					                 : Environment.NewLine + rHeader + rContent;
			}
			var status = response.StatusCode;
			var reason = response.ReasonPhrase;
			var state = isSuccessStatusCode ? "finished successfully" : "failed";
			// The response body is read whatever the status code; an empty body adds nothing to
			// the message.
			var responseContent = includeResponseContent ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : "";
			if (!string.IsNullOrEmpty(responseContent))
			{
				responseContent = Environment.NewLine + "Response-Content: " + $"{responseContent}";
			}

			var responseHeaderContent = response.Headers;
			var responseHeaders = "";
			if (responseHeaderContent.Any() && includeResponseHeaders)
			{
				var headers = responseHeaderContent.Select(h => h.Key + " = [" + String.Join(",", h.Value) + "]");
				responseHeaders = "{ "+string.Join(", ", headers)+ "}";
				responseHeaders = Environment.NewLine + $"Response-Headers: {responseHeaders}";
			}
			
			// The status is logged as its integer code, for example 404 with reason 'Not Found';
			// with a null logger the message is built but not written.
			logger?.Log(logLevel, "{Method}Request to '{RequestUrl}' {State} with StatusCode of '{StatusCode}/{Reason}'{Request}{ResponseHeaders}{ResponseContent}",
			            method, url, state, (int)status, reason, requestContent,responseHeaders, responseContent);
		}
	}
}
