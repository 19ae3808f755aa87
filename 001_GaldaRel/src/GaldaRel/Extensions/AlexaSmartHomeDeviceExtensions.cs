using GaldaRel.Homematic.Entities;
using GaldaRel.Models.Controller;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Extensions;

/// <summary>
/// Contains some extensions for the AlexaSmartHomeDevice 
/// </summary>
public static class AlexaSmartHomeDeviceExtensions
{
    /// <summary>
    /// Calls the LogDevice method on every element of the enumerable
    /// </summary>
    /// <param name="deviceList">The device list.</param>
    /// <param name="logger">The logger.</param>
    public static void LogDevices(this List<AlexaSmartHomeDevice> deviceList, ILogger logger)
    {
        foreach (var device in deviceList)
        {
            device.LogDevice(logger);
        }
    }

    /// <summary>
    /// Wraps the devices as device discovery payload, as endpoints for api version 3 or as <see cref="AlexaSmartHomeDevice"/> list otherwise
    /// </summary>
    /// <param name="devices">The devices.</param>
    /// <param name="model">The model.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>The device discovery payload</returns>
    public static object SerializeAsDeviceDiscoveryPayload(this List<AlexaSmartHomeDevice> devices, DeviceDiscoveryRequestModel model, ILogger logger)
    {
        // Only the exact string "3" selects the endpoint format; any other version, including
        // null, gets the legacy appliance list.
        switch (model.ApiVersion)
        {
            case "3":
                // Devices whose ToEndpoint returns null are dropped. The query is lazy, so
                // ToEndpoint runs only when the payload is enumerated during serialization.
                var endpoints = devices.Select(d => d.ToEndpoint(logger)).Where(e => e != null);
                return new { endpoints };
            default:
                // Unless the discovery mode is "ForceRealDiscovery" (any case), FixedCapabilities
                // is cleared on the caller's device objects themselves.
                if (model.DiscoveryMode == null || !model.DiscoveryMode.Equals("ForceRealDiscovery", StringComparison.OrdinalIgnoreCase))
                {
                    devices.ForEach(d => d.FixedCapabilities = null);
                }

                return new { discoveredAppliances = devices };
        }
    }
}
