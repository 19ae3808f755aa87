/*
 * Holds the options of one request accessor: whether response content is included, whether a model
 * is returned for failed requests, and a table of result factories keyed by HTTP status code.
 */
using DALDANEX.ApiClient.Enumerations;
using DALDANEX.ApiClient.Extensions;
using DALDANEX.ApiClient.Interfaces;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Xml.Serialization;

namespace DALDANEX.ApiClient.Classes
{
    public class RequestAccessor
    {
        protected bool IncludeResponseContentFlag { get; set; }
        protected bool IncludeModelWhenFailedFlag { get; set; }

        internal bool ResponseModelShouldIncludeContent => IncludeResponseContentFlag;

        internal bool AlwaysReturnResponseModel => IncludeModelWhenFailedFlag;

        /// <summary>
        /// Picks the factory for the exact status code. A failed request with no exact entry falls
        /// back to the entry under 0, so a failed 404 with only 0 registered uses that factory. A
        /// successful status with no exact entry returns false with a default model. The cast
        /// throws if the factory returns another type.
        /// </summary>
        internal bool ConfiguredRequestResult<TResponse>(bool success, HttpStatusCode statusCode, out TResponse resultModel)
        {
            resultModel = default;
            if (!ResultFunctions.TryGetValue(statusCode, out var func))
            {
                if (success || !ResultFunctions.TryGetValue(0, out func))
                {
                    return false;
                }
            }

            resultModel = (TResponse)func.Invoke();
            return true;
        }

        internal Type ApiClientInterfaceType { get; set; }

        protected IDictionary<HttpStatusCode, Func<object>> ResultFunctions { get; } = new Dictionary<HttpStatusCode, Func<object>>();
    }
}
