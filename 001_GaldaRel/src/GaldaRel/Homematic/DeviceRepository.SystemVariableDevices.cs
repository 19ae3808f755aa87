/*
 * Builds Alexa smart-home device descriptions from three sources: configured controllable
 * variables, the loaded system variable list, and one fixed device-discovery entry. The
 * control-variable builder merges all configuration entries that share an ISE id and cleaned Alexa
 * name into one device, collecting their command requests as actions and deriving capabilities
 * from them, and only assigns these after every entry has been read. The other two builders are
 * lazy iterators, so their devices are resolved, filled and logged only as the caller enumerates
 * them. All three take manufacturer name and version from ClientConfiguration and build each
 * device from ServiceProvider.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic;

public partial class DeviceRepository : IDeviceRepository
{
    private IEnumerable<AlexaSmartHomeDevice> CreateControlSysvarDevices(HConnectClientConfiguration configuration)
    {
        Logger.LogInformation("Repository is creating control system variable devices. Devicelist follows");

        // These three dictionaries share the same deviceKey, so a device, its actions and its
        // capabilities can be matched up again after the loop.
        Dictionary<string, AlexaSmartHomeDevice> devices = new();
        Dictionary<string, List<string>> deviceActions = new();
        Dictionary<string, List<Capability>> deviceCapbilitites = new();

        foreach (ConfigurationControlVariablesOption deviceVariable in configuration.ConfigurationControlVariablesOptions)
        {
            // An entry without an ISE id is skipped entirely and contributes no device, action or
            // capability.
            if (!deviceVariable.IseId.HasValue)
                continue;

            int iseId = deviceVariable.IseId.Value;
            bool newDevice = false;

            // For example, ISE id 1234 with an Alexa name that cleans to "kitchen" gives
            // "1234@kitchen", and a null name gives "1234@". The same variable under two Alexa
            // names therefore becomes two separate devices.
            string deviceKey = $"{iseId}@{deviceVariable.Alexaname?.CleanApplianceId() ?? ""}";
            if (!devices.TryGetValue(deviceKey, out AlexaSmartHomeDevice? device))
                device = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                        .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.ControlSysvarDevice)
                                        .WithDisplayCategories(AlexaSmartHomeDeviceDisplayCategory.Switch)
                                        .WithApplianceCategories(AlexaSmartHomeApplianceCategory.None);

            // Only a device whose ApplianceId is still empty is initialized and flagged for
            // adding. Later entries with the same key reuse the stored device, so name,
            // description and scope come from the first entry for that key.
            if (string.IsNullOrEmpty(device.ApplianceId))
            {
                newDevice = true;
                device.ApplianceId = $"HCCSV_{deviceKey}";
                device.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
                device.ModelName = "HMGW: CONTROL_SYSTEM_VARIABLE";
                device.Version = ClientConfiguration.AlexaDeviceVersion;
                device.FriendlyName = deviceVariable.Alexaname?.CleanFriendlyName() ?? "";
                device.FriendlyDescription = $"Steuerbare Homematic-Variable '{deviceVariable.Variablename}'";
                device.IsReachable = true;
                device.ExposeToAlexa = true;
                device.IsControllableVariable = true;
                device.SystemVariableIseId = iseId;
                if (!string.IsNullOrEmpty(deviceVariable.Scope))
                    device.Scopes = new(new[] { deviceVariable.Scope });
            }

            // Each key's capability list is created once and starts with the base Alexa interface,
            // before any command-specific capability is added.
            if (!deviceCapbilitites.ContainsKey(deviceKey))
            {
                deviceCapbilitites.Add(deviceKey, new List<Capability>());
                //Add Alexa To Every Device
                deviceCapbilitites[deviceKey]
                    .Add(new()
                    {
                        CapabilityInterface = "Alexa",
                        CapabilityType = "AlexaInterface",
                        Version = "3",
                        CapabilityProperties = null,
                    });
            }
            if (!deviceActions.ContainsKey(deviceKey)) deviceActions.Add(deviceKey, new List<string>());
            // The duplicate check is case-sensitive, but the switch lower-cases the command. So
            // "turnOn" and "TurnOn" are both kept as actions, while the Any check below still adds
            // PowerController only once.
            if (!deviceActions[deviceKey].Contains(deviceVariable.CommandRequest))
            {
                // A command request that matches no case is still recorded as an action but adds
                // no capability.
                switch (deviceVariable.CommandRequest.ToLower())
                {
                    case "turnon":
                    case "turnoff":
                        // turnOn and turnOff share a single PowerController, so a key that has
                        // both commands still gets just one.
                        if (!deviceCapbilitites[deviceKey].Any(c => c.CapabilityInterface.Equals("Alexa.PowerController", StringComparison.OrdinalIgnoreCase)))
                        {
                            Capability powerCapability = CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, AlexaInterfaceCapabilityName.powerState);
                            deviceCapbilitites[deviceKey].Add(powerCapability);
                        }
                        break;
                    // The three percentage commands likewise map to one PercentageController
                    // reporting the percentage property.
                    case "decrementpercentage":
                    case "incrementpercentage":
                    case "setpercentage":
                        if (!deviceCapbilitites[deviceKey].Any(c => c.CapabilityInterface.Equals("Alexa.PercentageController", StringComparison.OrdinalIgnoreCase)))
                        {
                            Capability percentageCapability = CapabilityFactory.Capability(AlexaSmartHomeInterface.PercentageController, null, true, true, AlexaInterfaceCapabilityName.percentage);
                            deviceCapbilitites[deviceKey].Add(percentageCapability);
                        }
                        break;
                    // The three target-temperature commands map to one ThermostatController
                    // reporting targetSetpoint.
                    case "decrementtargettemperature":
                    case "incrementtargettemperature":
                    case "settargettemperature":
                        if (!deviceCapbilitites[deviceKey].Any(c => c.CapabilityInterface.Equals("Alexa.ThermostatController", StringComparison.OrdinalIgnoreCase)))
                        {
                            Capability thermostatCapability = CapabilityFactory.Capability(AlexaSmartHomeInterface.ThermostatController, null, true, true, AlexaInterfaceCapabilityName.targetSetpoint);
                            deviceCapbilitites[deviceKey].Add(thermostatCapability);
                        }
                        break;
                }
                deviceActions[deviceKey].Add(deviceVariable.CommandRequest);
            }

            // The device is stored under its key at the end of its first iteration. Later entries
            // change the same object through the lookup at the top of the loop.
            if (newDevice)
                devices.Add(deviceKey, device);
        }

        // Actions and capabilities are assigned only here, so each device gets the merged result
        // of all its entries. Every key in devices has entries in both dictionaries, because they
        // are created in the same iteration that adds the device.
        foreach ((string deviceKey, AlexaSmartHomeDevice device) in devices)
        {
            device.Actions = deviceActions[deviceKey].ToArray();
            device.FixedCapabilities = deviceCapbilitites[deviceKey];
        }

        Logger.LogInformation("Repository has created {ControlVariablesCount} control system variable devices", devices.Count);
        return devices.Values.ToList();
    }

    /// <summary>
    /// This is a lazy iterator: a device is built only as enumeration reaches its system variable.
    /// </summary>
    private IEnumerable<AlexaSmartHomeDevice> CreateSysvarDevices()
    {
        Logger.LogInformation("Repository is creating system variable devices. Devicelist follows");
        int counter = 0;

        foreach (Systemvariable systemvariable in SysvarList.SystemVariables)
        {
            AlexaSmartHomeDevice device = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                                         .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.SysvarDevice)
                                                         .WithDisplayCategories(AlexaSmartHomeDeviceDisplayCategory.Switch)
                                                         .WithApplianceCategories(AlexaSmartHomeApplianceCategory.None);
            // The HCSV_ prefix keeps these ids apart from control-variable devices (HCCSV_) and
            // the special device (HCSD_), even when they share an ISE id.
            device.ApplianceId = $"HCSV_{systemvariable.IseId}";
            device.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
            device.ModelName = $"HMGW: SYSTEM_VARIABLE";
            device.Version = ClientConfiguration.AlexaDeviceVersion;
            device.FriendlyName = systemvariable.Name?.CleanFriendlyName() ?? "";
            device.FriendlyDescription = systemvariable.Name;
            device.IsReachable = true;

            device.Actions = new[]
            {
                "queryValues",
                "setValues",
            };
            // Unlike control-variable devices, these are flagged not to be exposed to Alexa. They
            // are marked as plain system variables that offer only querying and setting values.
            device.ExposeToAlexa = false;
            device.IsSystemVariable = true;
            // If the ISE id cannot be converted to an int, Convert throws and enumeration stops at
            // that variable.
            device.SystemVariableIseId = Convert.ToInt32(systemvariable.IseId);

            // The wildcard scope is used here, while control-variable devices take their scope
            // from configuration.
            device.Scopes = new HashSet<string>(new[] { "*" });
            device.LogDevice(Logger);
            counter++;
            yield return device;
        }
        // This summary is logged only if the caller enumerates the whole sequence.
        Logger.LogInformation("Repository has created {Counter} system variable devices", counter);
    }

    private IEnumerable<AlexaSmartHomeDevice> CreateSpecialDevices(string deviceDiscoveryUtterance, string deviceDiscoveryDescription)
    {
        Logger.LogInformation("Repository is creating special devices. Devicelist follows");
        AlexaSmartHomeDevice device = ServiceProvider.GetRequiredService<AlexaSmartHomeDevice>()
                                                     .ForDeviceType(AlexaSmartHomeDeviceTypeEnum.DeviceDiscoveryDevice)
                                                     .WithDisplayCategories(AlexaSmartHomeDeviceDisplayCategory.Switch)
                                                     .WithApplianceCategories(AlexaSmartHomeApplianceCategory.None);
        // The fixed appliance id means each call yields the same single discovery device.
        device.ApplianceId = $"HCSD_DEVDISC";
        device.ManufacturerName = ClientConfiguration.CustomDeviceManufacturerName;
        device.ModelName = $"HMGW: VG_SPECIAL_DEVICES";
        device.Version = ClientConfiguration.AlexaDeviceVersion;
        // The friendly name comes from the cleaned discovery utterance, or is empty when the
        // utterance is null.
        device.FriendlyName = deviceDiscoveryUtterance?.CleanFriendlyName() ?? "";
        device.FriendlyDescription = deviceDiscoveryDescription;
        device.IsReachable = true;
        device.Actions = new[] { "turnOn" };
        device.Scopes = new HashSet<string>(new[] { "*" });
        // The default capabilities are extended with PowerController, which fits the single turnOn
        // action this device offers.
        device.FixedCapabilities = CapabilityFactory.DefaultCapabilities()
            .Include(CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, AlexaInterfaceCapabilityName.powerState));

        device.LogDevice(Logger);
        Logger.LogInformation("Repository has created 1 special devices");
        yield return device;
    }
}
