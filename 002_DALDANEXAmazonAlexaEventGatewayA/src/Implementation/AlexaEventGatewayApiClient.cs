/*
 * Sends events to the gateway's Event endpoint with a bearer token and turns the HTTP outcome into
 * a result. The base ApiClient supplies the request builder and the Logger, and the constructor
 * passes the service provider through to it. The typed overload sends the event as object data and
 * returns a status, the numeric HTTP code and the response body. The raw-string overload sends
 * ready-made JSON and reports only success or failure.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.ApiClient.Classes;
using DALDANEX.ApiClient.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Threading.Tasks;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Implementation
{
    public class AlexaEventGatewayApiClient : ApiClient<AlexaEventGatewayEndpoint>, IAlexaEventGatewayApiClient
    {
        /// <summary>
        /// The body in the returned tuple is empty only for 202 Accepted; every other outcome
        /// returns the gateway's response content so callers can log or inspect it.
        /// </summary>
        public async Task<(AlexaEventGatewayStatus InternalStatus, int RequestStatus, string RequestResponse)> SendEventAsync(AlexaEventGatewayEvent gatewayEvent, string accessToken)
        {
            var response = await this
                .ClientRequest()
                .UseBearerAuthorization(accessToken)
                .WithObjectData(gatewayEvent)
                .PostAsync(AlexaEventGatewayEndpoint.Event);

            if (response.Result())
            {
                // A successful result with another code, such as 200 OK, is still treated as
                // InternalError, because only 202 counts as the gateway accepting the event.
                if(response.RequestStatusCode == HttpStatusCode.Accepted)
                    return (AlexaEventGatewayStatus.Accepted, (int) response.RequestStatusCode, "");

                base.Logger.LogError(
                    "The request to the alexa event gateway was successfull but the status code was not Http.Accepted which was expected. Received status code: '{StatusCode}'",
                    response.RequestStatusCode);

                return (AlexaEventGatewayStatus.InternalError, (int) response.RequestStatusCode, response.RequestResponseContent);
            }

            // Example: a 429 response becomes FloodingDetected and a 404 becomes InvalidReceiver,
            // while any unlisted code, such as 409, falls through to InternalError.
            AlexaEventGatewayStatus status = response.RequestStatusCode switch
            {
                HttpStatusCode.BadRequest => AlexaEventGatewayStatus.InvalidEventMessage,
                HttpStatusCode.Unauthorized => AlexaEventGatewayStatus.Unauthorized,
                HttpStatusCode.Forbidden => AlexaEventGatewayStatus.Forbidden,
                HttpStatusCode.NotFound => AlexaEventGatewayStatus.InvalidReceiver,
                HttpStatusCode.RequestEntityTooLarge => AlexaEventGatewayStatus.InvalidPayload,
                HttpStatusCode.TooManyRequests => AlexaEventGatewayStatus.FloodingDetected,
                HttpStatusCode.InternalServerError => AlexaEventGatewayStatus.InternalError,
                HttpStatusCode.ServiceUnavailable => AlexaEventGatewayStatus.RequestFailure,
                _ => AlexaEventGatewayStatus.InternalError
            };

            // The exception is logged on its own so its stack trace is kept next to the
            // status-mapping log entry below.
            if (response.RequestException != null)
            {
                base.Logger.LogError(response.RequestException,
                    "The request to the alexa event gateway could not be sent successfull as an exception occurred");
            }

            base.Logger.LogError("Failed to send an event to the event gateway: {Status} ==> {InternalStatus}",
                response.RequestStatusCode, status);
            return (status, (int) response.RequestStatusCode, response.RequestResponseContent);
        }

        /// <summary>
        /// This overload does no status mapping and no logging, so callers learn only whether the
        /// request succeeded.
        /// </summary>
        public async Task<bool> SendEventAsync(string gatewayEvent, string accessToken)
        {
            var response = await this.ClientRequest()
                .UseBearerAuthorization(accessToken)
                .WithJsonData(gatewayEvent)
                .PostAsync(AlexaEventGatewayEndpoint.Event);

            return response.Result();
        }

        public AlexaEventGatewayApiClient(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }
}
