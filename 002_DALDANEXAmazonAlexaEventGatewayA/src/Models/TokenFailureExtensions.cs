/*
 * Turns a token lookup outcome into a gateway status, so missing, invalid or expired receiver
 * tokens are reported with the same status type as send results.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Enumerations;
using System;

namespace DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models
{
    public static class TokenFailureExtensions
    {
        public static AlexaEventGatewayStatus ToEventGatewayStatus(this TokenFailure tokenFailure)
        {
            // None maps to Accepted, meaning a usable token, and Invalid maps to
            // ReceiverTokenEmpty. Any value outside the four named cases throws instead of getting
            // a guessed status.
            return tokenFailure switch
            {
                TokenFailure.NotFound => AlexaEventGatewayStatus.ReceiverMissingToken,
                TokenFailure.Invalid => AlexaEventGatewayStatus.ReceiverTokenEmpty,
                TokenFailure.Expired => AlexaEventGatewayStatus.ReceiverTokenExpired,
                TokenFailure.None => AlexaEventGatewayStatus.Accepted,
                _ => throw new ArgumentOutOfRangeException(nameof(tokenFailure), tokenFailure, "The event gateway status value is not a valid value")
            };
        }
    }
}
