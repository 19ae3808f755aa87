using System.Net;

namespace DALDANEX.ApiClient.Classes
{
    /// <summary>
    /// The response of a request of an api client
    /// </summary>
    public class RequestResponse
    {
        /// <summary>
        /// Creates the response for the given http response (null if the request was not sent) and response model
        /// </summary>
        public static RequestResponse<TResponse> FromResponse<TResponse>(HttpResponseMessage? response, TResponse responseModel)
        {
            return new RequestResponse<TResponse>
            {
                ResponseModel = responseModel,
                RequestStatusCode = response?.StatusCode ?? default
            };
        }
    }

    /// <summary>
    /// The response of a request of an api client with the response model
    /// </summary>
    /// <typeparam name="TResponse">The expected response type</typeparam>
    public class RequestResponse<TResponse> : RequestResponse
    {
        /// <summary>
        /// True if the request succeeded
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The deserialized response
        /// </summary>
        public TResponse ResponseModel { get; internal set; }

        /// <summary>
        /// The http status code of the response; 0 if the request failed without a status code
        /// </summary>
        public HttpStatusCode RequestStatusCode { get; internal set; }

        /// <summary>
        /// The content of the response
        /// </summary>
        public string? RequestResponseContent { get; private set; }

        /// <summary>
        /// The exception the request failed with
        /// </summary>
        public Exception? RequestException { get; private set; }

        /// <summary>
        /// The message describing the failure
        /// </summary>
        public string? FailureMessage { get; private set; }

        /// <summary>
        /// True if a <see cref="ResponseContentModel"/> result receives the response content (IncludeResponseContent)
        /// </summary>
        public bool ShouldIncludeResponseContent => RequestAccessor?.ResponseModelShouldIncludeContent ?? false;

        /// <summary>
        /// True if a model is returned even if the request failed (IncludeModelWhenFailed)
        /// </summary>
        public bool AlwaysReturnResponseModel => RequestAccessor?.AlwaysReturnResponseModel ?? false;

        private RequestAccessor? RequestAccessor { get; set; }

        private HttpStatusCode ResponseStatusCode { get; set; }

        private string? FailedLogMessage { get; set; }

        public HttpStatusCode GetResponseStatusCode() => ResponseStatusCode;

        public RequestAccessor? GetRequestAccessor() => RequestAccessor;

        public string? GetResponseContent() => RequestResponseContent;

        public string? GetResponseFailedLogMessage() => FailedLogMessage;

        public bool GetResponseSuccess() => Success;

        /// <summary>
        /// Gets the result configured for the status code of the response (OnStatus, OnNotAuthorized, OnFailedStatus)
        /// </summary>
        public bool HasConfiguredRequestResult(out TResponse result)
        {
            result = default;
            return RequestAccessor != null && RequestAccessor.ConfiguredRequestResult(Success, RequestStatusCode, out result);
        }

        public RequestResponse<TResponse> WithRequestAccessor(RequestAccessor requestAccessor)
        {
            RequestAccessor = requestAccessor;
            return this;
        }

        /// <summary>
        /// Marks the response as failed
        /// </summary>
        /// <param name="message">The message describing the failure</param>
        /// <param name="exception">The exception the request failed with</param>
        /// <param name="statusCode">The failed status code of the response; null if the request failed without one</param>
        public RequestResponse<TResponse> Failed(string message, Exception? exception, HttpStatusCode? statusCode)
        {
            Success = false;
            FailureMessage = message;
            RequestException = exception;
            RequestStatusCode = statusCode ?? default;
            return this;
        }

        /// <summary>
        /// Marks the response as successful
        /// </summary>
        /// <param name="statusCode">The status code read from the response; if not set the one of the http response is kept</param>
        public RequestResponse<TResponse> Successfull(HttpStatusCode statusCode)
        {
            Success = true;
            if (statusCode != default)
            {
                RequestStatusCode = statusCode;
            }
            return this;
        }

        /// <summary>
        /// Keeps the response content, the status code read from the response and the log message (success is set by Failed or Successfull)
        /// </summary>
        public RequestResponse<TResponse> WithResponseContent(string? content, HttpStatusCode statusCode, bool success, string logMessage)
        {
            RequestResponseContent = content;
            ResponseStatusCode = statusCode;
            FailedLogMessage = logMessage;
            return this;
        }
    }
}
