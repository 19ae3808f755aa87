/*
 * Maps a Homematic remote control onto an Alexa switch. The switch has a PowerController and a
 * ModeController instance "Remote.Action" whose modes are Press.Short, Press.Long and Press.None.
 * GetOperatableChannels turns each key-type channel that has both configured press datapoints into
 * an operatable channel. It stores on that channel which datapoint ise id each mode maps to.
 * GetCapabilities advertises the ModeController from those discovery properties. ModeValue later
 * reads the same mapping to turn a requested mode into a TurnOn or TurnOff request, and
 * GetReportPropertiesOnAction builds the mode and powerState reports from that request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using HConnectNetCoreLibrary.Extensions;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;

namespace GaldaRel.Homematic.Entities.Attributes
{
	/// <summary>
	/// The attribute can only be placed on fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RemoteControlAttribute : HomematicPropertyAttribute
	{
		/// <summary>
		/// One device can yield several operatable channels; GetOperatableChannels produces one per
		/// qualifying key channel.
		/// </summary>
		public override bool HandlesMultipleChannels => true;

		public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;

		public override bool CanQueryValue => true;
		public override bool CanTurnOn => true;
		public override bool CanTurnOff => true;
		public override bool CanTurnOnWithLevel => false;
		public override bool CanIncrementLevel => false;
		public override bool CanDecrementLevel => false;
		public override bool CanSetTemperature => false;
		public override bool CanIncrementTemperature => false;
		public override bool CanDecrementTemperature => false;
		public override bool CanBoostTemperature => false;
		public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.None;
		/// <summary>
		/// Both press directions write "true", so the direction is chosen by which datapoint is
		/// written, not by the value.
		/// </summary>
		public override string TurnOnValue => "true";
		public override string AutoModeValue => string.Empty;
		public override string ManuModeValue => string.Empty;
		public override string TurnOffValue => "true";
		public override string TurnOnWithLevelValue => "";
		public override string SetTargetTemperatureValue => "";
		public override string SetPercentageValue => "";
		public override string SetColorTemperatureValue => "{0}";
		public override string SetColorValue => "{0}";

		/// <summary>
		/// Every request, listed or not, gets a minimum of zero; the explicit arms give the same
		/// result as the default arm.
		/// </summary>
		public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
		{
			return deviceRequest switch
			{
				HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.TurnOnRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.ProActivelyReport => decimal.Zero,
				HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.SetPercentageRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.IncrementPercentageRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.SetColorRequest => decimal.Zero,
				_ => decimal.Zero
			};
		}

		/// <summary>
		/// The maximum is one for power, temperature, query, channel and percentage requests, and
		/// zero for color requests and any unlisted request.
		/// </summary>
		public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
		{
			return deviceRequest switch
			{
				HomematicDeviceActionRequestEnum.TurnOnRequest => decimal.One,
				HomematicDeviceActionRequestEnum.TurnOffRequest => decimal.One,
				HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest => decimal.One,
				HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest => decimal.One,
				HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest => decimal.One,
				HomematicDeviceActionRequestEnum.ProActivelyReport => decimal.One,
				HomematicDeviceActionRequestEnum.QueryStateRequest => decimal.One,
				HomematicDeviceActionRequestEnum.ChangeChannelRequest => decimal.One,
				HomematicDeviceActionRequestEnum.SetPercentageRequest => decimal.One,
				HomematicDeviceActionRequestEnum.IncrementPercentageRequest => decimal.One,
				HomematicDeviceActionRequestEnum.DecrementPercentageRequest => decimal.One,
				HomematicDeviceActionRequestEnum.SetColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => decimal.Zero,
				HomematicDeviceActionRequestEnum.SetColorRequest => decimal.Zero,
				_ => decimal.Zero
			};
		}

		public override string QueryOffStateValue => "";

		public override string Name
		{
			get
			{
				return "Handsender";
			}
		}

		/// <summary>
		/// The expression body builds a new list on each read, so a caller that changes it does not
		/// affect other callers.
		/// </summary>
		public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories => new List<AlexaSmartHomeDeviceDisplayCategory>
		{
			AlexaSmartHomeDeviceDisplayCategory.Switch
		};

		public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => new List<AlexaSmartHomeApplianceCategory>
		{
			AlexaSmartHomeApplianceCategory.Switch
		};

		/// <summary>
		/// Starts from the default capabilities plus PowerController. It then adds one
		/// ModeController for each channel that carries ModeController discovery properties, taking
		/// its resources, semantics and instance name from that channel. The three modes are
		/// unordered and have German friendly names only.
		/// </summary>
		public override List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
		{
			var capabilities = CapabilityFactory.DefaultCapabilities()
				.Include(CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, default(AlexaInterfaceCapabilityName)));
			foreach (var operatableChannel in operatableChannels)
			{
				if (operatableChannel.TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface.ModeController, out var discoveryProperties))
				{
					capabilities.Add(CapabilityFactory.Capability(AlexaSmartHomeInterface.ModeController, new ModeControllerDeviceConfiguration
					{
						Ordered = false,
						SupportedModes = DeviceConfigurationMode.BuildModes(new DeviceConfigurationMode[]
							{
							DeviceConfigurationMode.Create("Press.Short", FriendlyNameResources.Create(FriendlyName.For("de-DE","Kurz"))),
							DeviceConfigurationMode.Create("Press.Long", FriendlyNameResources.Create(FriendlyName.For("de-DE","Lang"))),
							DeviceConfigurationMode.Create("Press.None", FriendlyNameResources.Create(FriendlyName.For("de-DE","Inaktiv"))),
							})
					}, true, true, AlexaInterfaceCapabilityName.Mode).WithResources(discoveryProperties.CapabilityResources)
					.WithSemantics(discoveryProperties.Semantics)
					.ForInstance(discoveryProperties.InstanceName));
				}
			}
			return capabilities;
		}

		/// <summary>
		/// Scans Key and VirtualKey channels in list order and returns the ise id of the first
		/// datapoint of the given type. For example, channels [Key without that type, VirtualKey
		/// with it at id 1234] give 1234. If no channel has the type, the null from FirstOrDefault
		/// falls through to 0.
		/// </summary>
		int DeviceChannelIseId(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
		{
			var levelIseIds = deviceChannels
				.Where(dc => dc.Type == DeviceChannelTypeEnum.Key || dc.Type == DeviceChannelTypeEnum.VirtualKey)
				.ToList()
				.Select(dc =>
				{
					var levelDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
					return levelDatapoint?.IseId;
				});
			return levelIseIds.FirstOrDefault(iseId => iseId.HasValue) ?? default;
		}

		/// <summary>
		/// Produces two reports for each handled request, a mode report on instance "Remote.Action"
		/// and a powerState report. TurnOn gives Press.Long and ON, TurnOff gives Press.Short and
		/// OFF, QueryState gives Press.None and OFF. Any other request returns an empty list.
		/// </summary>
		public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
		{
			var reportProperties = new List<ReportProperty>();
			var homematicDeviceActionRequest = deviceAction.DeviceActionRequest;
			var newValue = deviceAction.NewValue;
			switch (homematicDeviceActionRequest)
			{
				case HomematicDeviceActionRequestEnum.TurnOnRequest:
					{
						// The mode report is bound to the first Level datapoint id of the key
						// channels, or 0 if there is none. Its converter ignores the value it is
						// given and always yields "Press.Long".
						var modeReportProperty = new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.ModeController, "mode", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), _ => "Press.Long").ForInstance("Remote.Action");
						modeReportProperty.SetIseValueFromString(newValue);
						reportProperties.Add(modeReportProperty);
						reportProperties.Add(new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(string), typeof(string)));
						break;
					}
				case HomematicDeviceActionRequestEnum.TurnOffRequest:
					{
						// Same as the TurnOn case, except that the converter always yields
						// "Press.Short" and powerState is reported as OFF.
						var modeReportProperty = new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.ModeController, "mode", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), _ => "Press.Short").ForInstance("Remote.Action");
						modeReportProperty.SetIseValueFromString(newValue);
						reportProperties.Add(modeReportProperty);
						reportProperties.Add(new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(string), typeof(string)));
						break;
					}
				case HomematicDeviceActionRequestEnum.QueryStateRequest:
					{
						// A query has no press to report, so this uses the literal "Press.None"
						// instead of a datapoint id and converter.
						var modeReportProperty = new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.ModeController, "mode", "Press.None", typeof(string), typeof(decimal))
							.ForInstance("Remote.Action");
						modeReportProperty.SetIseValueFromString(newValue);
						reportProperties.Add(modeReportProperty);
						reportProperties.Add(new ReportProperty(homematicDeviceActionRequest, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(string), typeof(string)));
						break;
					}
			}
			return reportProperties;
		}

		/// <summary>
		/// Uses the same channel-type filter as the first stage of GetOperatableChannels, but does
		/// not check the configured press datapoints.
		/// </summary>
		public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
		{
			return deviceChannels
				.Where(dc => dc.Type == DeviceChannelTypeEnum.Key
						  || dc.Type == DeviceChannelTypeEnum.VirtualKey
						  || dc.Type == DeviceChannelTypeEnum.ClimateControl)
				.ToList();
		}

		/// <summary>
		/// A remote control triggers no follow-up actions.
		/// </summary>
		public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
		{
			return Enumerable.Empty<AdditionalDeviceAction>();
		}

		/// <summary>
		/// Matches the mode name without regard to case. Short and Long give "true", None gives
		/// "false", and any other name returns empty at once. A known mode still returns empty
		/// unless the channel's ModeController additional resources map that mode to a datapoint
		/// ise id.
		/// </summary>
		public override string ModeValue(string mode, OperatableChannel operatableChannel, DeviceAction deviceAction)
		{
			var originalCommand = mode.Equals("Press.Short", StringComparison.OrdinalIgnoreCase)
				? "true"
				: mode.Equals("Press.Long", StringComparison.OrdinalIgnoreCase)
					? "true"
					: mode.Equals("Press.None", StringComparison.OrdinalIgnoreCase)
						? "false"
						: string.Empty;
			if (string.IsNullOrEmpty(originalCommand))
			{
				return originalCommand;
			}
			if (!operatableChannel.TryGetDiscoveryPropertiesOf(AlexaSmartHomeInterface.ModeController, out var discoveryProperties) || discoveryProperties.AdditionalResources == null || !discoveryProperties.AdditionalResources.TryGetValue(mode, out var mapsToIseId))
			{
				return string.Empty;
			}
			// The mapped id must belong to exactly one of the turnOn or turnOff entries, otherwise
			// Single throws. For example, Press.Long is stored as the turn-on id, say 4711, so the
			// turnOn entry is found.
			var turnDatapoint = operatableChannel.OperationDatapointIseIds
				.Single(c => c.Key is OperationDatapointNameEnum.turnOn or OperationDatapointNameEnum.turnOff && c.Value.Equals(Convert.ToInt32(mapsToIseId)))
				.Key;
			// The request is rewritten on the shared deviceAction, so later steps such as
			// GetReportPropertiesOnAction see TurnOn or TurnOff instead of the mode request.
			if (turnDatapoint == OperationDatapointNameEnum.turnOn)
			{
				deviceAction.DeviceActionRequest = HomematicDeviceActionRequestEnum.TurnOnRequest;
			}
			else if (turnDatapoint == OperationDatapointNameEnum.turnOff)
			{
				deviceAction.DeviceActionRequest = HomematicDeviceActionRequestEnum.TurnOffRequest;
			}
			else
			{
				return string.Empty;
			}
			return originalCommand;
		}

		public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
		{
			var operatableChannels = new List<OperatableChannel>();
			// The low-battery datapoint is searched across all channels of the device, not per
			// channel, and the first match wins.
			var lowbatDatapoint = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
			// Zero means no low-battery datapoint was found.
			var lowBatIseId = lowbatDatapoint?.IseId ?? default;

			// Keeps Key, VirtualKey and ClimateControl channels that contain both the configured
			// turn-on and turn-off datapoint types. A channel missing either one produces no
			// operatable channel.
			deviceChannels
				.Where(dc => dc.Type == DeviceChannelTypeEnum.Key
						  || dc.Type == DeviceChannelTypeEnum.VirtualKey
						  || dc.Type == DeviceChannelTypeEnum.ClimateControl)
				.Where(dc => dc.Datapoints.Any(dp => dp.Type == config.RemoteControlConfig.TurnOnDatapointType))
				.Where(dc => dc.Datapoints.Any(dp => dp.Type == config.RemoteControlConfig.TurnOffDatapointType))
				.ToList()
				.ForEach(dc =>
				{
					// Every produced channel gets the same German friendly name for its press
					// action.
					var discoveryPropertiesResources = CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For("de-DE", "Tastendruck ausführen")));
					var modeControllerAdditionalResources = new List<(string, object)>();

					var turnOnDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == config.RemoteControlConfig.TurnOnDatapointType);
					var turnOffDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == config.RemoteControlConfig.TurnOffDatapointType);
					// Press.Long is paired with the turn-on datapoint and Press.Short with the
					// turn-off one. ModeValue reads these pairs back to choose the request.
					if (turnOnDatapoint != null)
					{
						(string, object) additionalResource = ("Press.Long", turnOnDatapoint.IseId);
						modeControllerAdditionalResources.Add(additionalResource);
					}
					if (turnOffDatapoint != null)
					{
						(string, object) additionalResource = ("Press.Short", turnOffDatapoint.IseId);
						modeControllerAdditionalResources.Add(additionalResource);
					}
					// ApplianceId comes from the cleaned channel address and is empty when the
					// address is null. Every channel starts with the turnOn, turnOff and setMode
					// actions and an empty datapoint map.
					var operatableChannel = new OperatableChannel
					{
						IgnoreChannel = dc.IgnoreChannel,
						ChannelIseId = dc.IseId,
						Device = dc.Device,
						ApplianceId = dc.Address?.CleanApplianceId() ?? "",
						FriendlyName = dc.Name,
						FriendlyDescription = $"Gerät: {dc.Name}",
						Actions = new List<OperationDatapointNameEnum> { OperationDatapointNameEnum.turnOn, OperationDatapointNameEnum.turnOff, OperationDatapointNameEnum.setMode },
						OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>(),
						Scopes = dc.Scopes,
						Rooms = dc.Rooms,
						Trades = dc.Trades,
						CustomCommandSequences = dc.CustomCommandSequences
					}
					.WithPropertiesFor(AlexaSmartHomeInterface.ModeController, "Remote.Action", null, discoveryPropertiesResources, null, modeControllerAdditionalResources.ToArray());
        
					// Both the turn-on and the turn-off ids are registered under setMode as well
					// as under their own action.
					if (turnOnDatapoint != null)
					{
						operatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.turnOn, turnOnDatapoint.IseId);
						operatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.setMode, turnOnDatapoint.IseId);
					}
					if (turnOffDatapoint != null)
					{
						// The map was created empty above and only turnOn may have been added
						// since, so adding turnOff here cannot hit an existing key.
						operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.turnOff, turnOffDatapoint.IseId);
						operatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.setMode, turnOffDatapoint.IseId);
					}
					// Only the first produced channel receives the low-battery query; resetting
					// the id to 0 keeps later channels from getting it.
					if (lowBatIseId != default)
					{
						operatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
						lowBatIseId = default;
					}
					// Each custom command is added to Actions once. TryAdd maps it to -1 only when
					// the command has no datapoint yet, so an existing turnOn or turnOff id is
					// kept.
					foreach (var customCommandSequence in operatableChannel.CustomCommandSequences)
					{
						var actions = operatableChannel.Actions;
						if (!actions.Contains(customCommandSequence.OriginalCommand))
						{
							actions.Add(customCommandSequence.OriginalCommand);
						}
						_ = operatableChannel.OperationDatapointIseIds.TryAdd(customCommandSequence.OriginalCommand, -1);
					}
					operatableChannels.Add(operatableChannel);
				});

			return operatableChannels;
		}

		/// <summary>
		/// No additional action types are defined for this device.
		/// </summary>
		public override IEnumerable<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
		{
			return Enumerable.Empty<(HomematicDeviceActionEnum, HomematicDeviceActionValueType)>();
		}

		/// <summary>
		/// Values are returned exactly as given, whatever the value type.
		/// </summary>
		public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
		{
			return valueToFormat;
		}
	}
}
