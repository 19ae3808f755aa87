using System.Net;

namespace DALDANEX.ApiClient.Classes
{
    /// <summary>
    /// Base class of response models which receive the response content, status code and failure log message
    /// of the request (see <c>RequestResponseExtensions.Result</c> with <c>IncludeResponseContent()</c>).
    /// </summary>
    public class ResponseContentModel
    {
        public string? ResponseContent { get; set; }
        public HttpStatusCode ResponseStatusCode { get; set; }
        public string? FailedLogMessage { get; set; }
        public bool Success { get; set; }
    }
}
