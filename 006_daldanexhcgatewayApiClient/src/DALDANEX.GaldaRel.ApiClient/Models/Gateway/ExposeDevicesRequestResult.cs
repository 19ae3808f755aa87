using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway
{
    using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Models.AlexaEventLog;
    using DALDANEX.GaldaRel.ApiClient.Enumerations;

    /// <summary>
    /// Represents the expose devices result.
    /// </summary>
    public class ExposeDevicesRequestResult
    {
        /// <summary>
        /// The content submitted by the gateway.
        /// </summary>
        public string[] SubmittedGatewayContent { get; set; } = new List<string>().ToArray();

        /// <summary>
        /// The result status of the exposure set.
        /// </summary>
        public ExposeDevicesStatus Status { get; set; }

        /// <summary>
        /// The status details.
        /// </summary>
        public string StatusDetails { get; set; }

        /// <summary>
        /// The number of devices which should be exposed.
        /// </summary>
        public int NumberOfDevices { get; set; }

        /// <summary>
        /// The number of devices to expose.
        /// </summary>
        public int NumberOfDevicesToExpose { get; set; }

        /// <summary>
        /// The number of exposed devices.
        /// </summary>
        public int NumberOfExposedDevices { get; set; }

        /// <summary>
        /// Value indicating if any connected accounts exposure failed.
        /// </summary>
        public bool ConnectedAccountsWithFailures { get; set; }

        /// <summary>
        /// Expose devices request unauthorized result.
        /// </summary>
        /// <returns>The expose devices result set.</returns>
        public static ExposeDevicesRequestResult ForUnauthorizedRequest() => new ExposeDevicesRequestResult
        {
            Status = ExposeDevicesStatus.RequestUnauthorized,
        };


        /// <summary>
        /// The event logs of event gateway for error analyze purposes.
        /// </summary>
        public EventGatewayLog[] Eventlogs { get; set; }
    }
}
