/*
 * Plain holder for an asynchronous response. It keeps the correlation token, endpoint id, auth
 * token, properties and sync response as plain strings.
 */
using GaldaRel.Models.Controller;

namespace GaldaRel.Models
{
    public class AlexaAsyncResponse
    {
        public string CorrelationToken { get; set; }

        public string EndpointId { get; set; }

        public string AuthToken { get; set; }

        public string Properties { get; set; }

        public string SyncResponse { get; set; }
    }
}
