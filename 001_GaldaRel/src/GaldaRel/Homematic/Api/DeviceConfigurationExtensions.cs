/*
 * Fetches every configured device configuration in parallel, then checks each HTTP result one
 * after another. Each success fills its configuration stream, and each failure adds an error
 * message to a list. The method returns a success result only when no check failed. Otherwise it
 * returns the last failing check result with all collected messages attached. Any exception
 * becomes an XML API error result with a German user-facing message and a client log entry.
 */
using GaldaRel.ConnectedDevices.Configuration.Enumerations;
using GaldaRel.ConnectedDevices.Configuration.Models;
using GaldaRel.Models.ClientLog;
using DALDANEX.ApiClient.Extensions;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic.Api;

/// <summary>
/// Contains static methods to handle the device configuration as extension methods
/// </summary>
public static class DeviceConfigurationExtensions
{
    /// <summary>
    /// Gets the getconfigfile result from a device.
    /// </summary>
    /// <param name="deviceConfigurations">The device configurations.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="clientLogger">The client logger.</param>
    /// <returns>A <see cref="GetDeviceConfigurationResult"/> class instance, that contains the function results.</returns>
    public static async Task<GetDeviceConfigurationResult> GetConfigurations(this Dictionary<DeviceConfigTypeEnum, IDeviceConfig> deviceConfigurations, ILogger logger, IGaldaRelClientLogger clientLogger)
    {
        try
        {
            // Every fetch finishes before the loop below reads the request results.
            await Parallel.ForEachAsync(deviceConfigurations, async (pair, _) =>
            {
                var deviceConfig = pair.Value;
                await deviceConfig.GetConfigurationAsync();
            });
            var httpGetResults = deviceConfigurations.Values.Select(dc => dc.GetRequestResult()).ToList();
            GetDeviceConfigurationResult failedResult = null;
            List<string> errorMessages = new();
            foreach (var deviceConfigHttpGetResult in httpGetResults)
            {
                // The checks and stream population run sequentially, after the parallel fetch
                // phase has ended.
                var checkResult = await deviceConfigHttpGetResult.DeviceConfig.CheckHttpGetResult();
                if (checkResult.IsSuccessResult)
                {
                    // The check's UseEmptyStream flag is passed on and tells the device config
                    // whether to create an empty default stream.
                    await deviceConfigHttpGetResult.DeviceConfig.PopulateConfigurationStreamAsync(checkResult.UseEmptyStream);
                }
                else
                {
                    var errorMessage = deviceConfigHttpGetResult.DeviceConfig.GetDeviceConfigStreamError();
                    errorMessages.Add(errorMessage);
                    deviceConfigHttpGetResult.HttpResponseMessage.Log(logger, false);
                    // Each failure overwrites this value, so when several configs fail, the state
                    // and message of the last one are returned.
                    failedResult = checkResult;
                }
            }

            if (failedResult == null)
            {
                return new GetDeviceConfigurationResult
                {
                    IsSuccessResult = true,
                    DeviceConfigApiState = DeviceConfigApiStateEnum.None,
                    DeviceConfigApiErrorMessage = string.Empty
                };
            }

            // The list holds messages from every failing config, not only from the one whose
            // result is returned.
            failedResult.ErrorMessages = errorMessages;
            return failedResult;
        }
        catch (Exception ex)
        {
            // An exception from any fetch, check or stream population lands here and reports
            // failure for the whole call, even if some configs were already populated.
            var errorMessage = $@"Get DeviceConfiguration throws an unexpected error. Maybe the URL of the connected device is wrong, the device is offline or not reachable or there is no needed api installed on it (For example the XML-Api). {ex.Message}";
            logger.LogError(ex, "{Message}", errorMessage);
            clientLogger.Log(GaldaRel.NetConfig.LogEntryActionTypeEnum.DeviceDiscovery, errorMessage);
            return new GetDeviceConfigurationResult
            {
                IsSuccessResult = false,
                DeviceConfigApiState = DeviceConfigApiStateEnum.XmlApiResultError,
                DeviceConfigApiErrorMessage = @$"Die Geräteerkennung ist fehlgeschlagen. Entweder ist die Url des verbundenen Gerätes falsch, das Gerät ist offline oder nicht erreichbar, bzw. es fehlt ein notwendiges Plugin auf dem Gerät (z.B. die XML-Api). [{ex.Message}]"
            };
        }
    }
}
