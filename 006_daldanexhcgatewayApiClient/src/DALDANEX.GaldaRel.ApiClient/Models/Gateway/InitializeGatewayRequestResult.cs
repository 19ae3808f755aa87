namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway
{
    using DALDANEX.GaldaRel.ApiClient.Enumerations;

    /// <summary>
    /// Represents the result of a intialize gateway request result.
    /// </summary>
    public class InitializeGatewayRequestResult
    {
        /// <summary>
        /// The result status of the initialize request.
        /// </summary>
        public InitializeGatewayStatus Status { get; set; }

        /// <summary>
        /// The status details.
        /// </summary>
        public string StatusDetails { get; set; }

        /// <summary>
        /// Unauthorized request result.
        /// </summary>
        /// <returns>The initialize gateway result.</returns>
        public static InitializeGatewayRequestResult ForUnauthorizedRequest() => new InitializeGatewayRequestResult
        {
            Status = InitializeGatewayStatus.RequestUnauthorized,
        };
    }
}
