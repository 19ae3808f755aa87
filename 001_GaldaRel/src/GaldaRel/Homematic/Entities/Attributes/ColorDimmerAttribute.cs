/*
 * Describes a colour-capable dimmer to the Alexa side: which operations it supports, the value
 * strings and ranges written to Homematic, and the Alexa capabilities and light category it
 * reports. GetOperatableChannels turns each dimmer or climate-control channel into an
 * OperatableChannel that maps action names to datapoint IseIds. Colour datapoints on channels
 * without a level are folded into the main channel's entry. That method also sets HasOldLevel,
 * which TurnOnValue reads, so TurnOnValue follows the channels last passed to it.
 * GetReportPropertiesOnAction builds the power, brightness and colour properties reported for each
 * request, finding datapoint IDs through DeviceChannelIseId and converting raw values with small
 * lambdas.
 */
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaRel.Homematic.Entities.Attributes;

/// <summary>
/// The attribute instance keeps state between calls (MainChannelIndex, HasOldLevel), so the order
/// in which its methods are called affects their results.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ColorDimmerAttribute : HomematicPropertyAttribute
{
	/// <summary>
	/// Reset to false and then set by every GetOperatableChannels call, so it describes only the
	/// channels from the most recent call; it becomes true when any of those channels has an
	/// OldLevel datapoint.
	/// </summary>
	private bool HasOldLevel { get; set; }
	/// <summary>
	/// -1 means each channel keeps its own name and colour datapoints are not merged. Any other
	/// value is the channel index whose operatable entry receives the setColor action.
	/// </summary>
	public int MainChannelIndex { get; set; } = -1;
	public override bool HandlesMultipleChannels => false;
	public override ThermostateDeviceTypeEnum ThermostateDeviceType => ThermostateDeviceTypeEnum.NoThermostate;
	public override bool CanQueryValue => true;
	public override bool CanTurnOn => true;
	public override bool CanTurnOff => true;
	public override bool CanTurnOnWithLevel => true;
	public override bool CanIncrementLevel => true;
	public override bool CanDecrementLevel => true;
	public override bool CanSetTemperature => false;
	public override bool CanIncrementTemperature => false;
	public override bool CanDecrementTemperature => false;
	public override bool CanBoostTemperature => false;
	public override DeviceLevelParameterTypeEnum DeviceLevelParameterType => DeviceLevelParameterTypeEnum.Percent;
	/// <summary>
	/// When HasOldLevel is true, the turnOn ID points at the OldLevel datapoint and "true" is
	/// written there. Otherwise "1" is written to the level datapoint, which is full brightness on
	/// the 0 to 1 scale used by MaximumValue.
	/// </summary>
	public override string TurnOnValue => HasOldLevel ? "true" : "1";
	public override string AutoModeValue => string.Empty;
	public override string ManuModeValue => string.Empty;
	public override string TurnOffValue => "0";
	/// <summary>
	/// The "{0}" templates receive the requested value when they are formatted; SetPercentageValue
	/// is also used by FormatAdditionalDeviceActionValue.
	/// </summary>
	public override string TurnOnWithLevelValue => "{0}";
	public override string SetTargetTemperatureValue => "";
	public override string SetPercentageValue => "{0}";
	public override string SetColorTemperatureValue => "{0}";
	public override string SetColorValue => "{0}";
	public override string Name => "ColorDimmer";
	public override string QueryOffStateValue => "0.000000";

	public override List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories =>
		[
			AlexaSmartHomeDeviceDisplayCategory.Light
		];

	public override List<AlexaSmartHomeApplianceCategory> ApplianceCategories => [AlexaSmartHomeApplianceCategory.Light];


	/// <summary>
	/// Every request type gives 0 here, including unlisted ones through the default arm; the
	/// grouped arms only mirror the layout of MaximumValue.
	/// </summary>
	public override decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest)
	{
		return deviceRequest switch
		{
			HomematicDeviceActionRequestEnum.TurnOnRequest
				or HomematicDeviceActionRequestEnum.TurnOffRequest
				or HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.ProActivelyReport
				or HomematicDeviceActionRequestEnum.QueryStateRequest
				or HomematicDeviceActionRequestEnum.ChangeChannelRequest => 0,

			HomematicDeviceActionRequestEnum.SetPercentageRequest
				or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
				or HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 0,

			HomematicDeviceActionRequestEnum.SetColorTemperatureRequest
				or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest
				or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 0,

			HomematicDeviceActionRequestEnum.SetColorRequest => 0,
			_ => 0
		};
	}

	/// <summary>
	/// Power, percentage, query and colour-temperature requests use a 0 to 1 scale, colour allows
	/// up to 200, and any other request gives 0.
	/// </summary>
	public override decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest)
	{
		return deviceRequest switch
		{
			HomematicDeviceActionRequestEnum.TurnOnRequest
				or HomematicDeviceActionRequestEnum.TurnOffRequest
				or HomematicDeviceActionRequestEnum.SetTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.IncrementTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.DecrementTargetTemperatureRequest
				or HomematicDeviceActionRequestEnum.ProActivelyReport
				or HomematicDeviceActionRequestEnum.QueryStateRequest
				or HomematicDeviceActionRequestEnum.ChangeChannelRequest => 1,

			HomematicDeviceActionRequestEnum.SetPercentageRequest
				or HomematicDeviceActionRequestEnum.IncrementPercentageRequest
				or HomematicDeviceActionRequestEnum.DecrementPercentageRequest => 1,

			HomematicDeviceActionRequestEnum.SetColorTemperatureRequest
				or HomematicDeviceActionRequestEnum.IncreaseColorTemperatureRequest
				or HomematicDeviceActionRequestEnum.DecreaseColorTemperatureRequest => 1,

			HomematicDeviceActionRequestEnum.SetColorRequest => 200,
			_ => 0
		};
	}

	/// <summary>
	/// Only Dimmer and ClimateControl channels are kept; the configuration argument is not read.
	/// </summary>
	public override List<Channel> GetValidChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
	{
		return deviceChannels.Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer || dc.Type == DeviceChannelTypeEnum.ClimateControl).ToList();
	}

	/// <summary>
	/// Returns the IseId of the first datapoint of the requested type on a dimmer or
	/// climate-control channel, or 0 if there is none. For Color it searches every channel of the
	/// first channel's device instead of the list it was given, because the colour datapoint can
	/// sit on a sibling channel that has no level. First() throws on an empty list in that case.
	/// </summary>
	private int DeviceChannelIseId(IEnumerable<Channel> possibleDeviceChannels, DeviceChannelDatapointType datapointType)
	{
		var iseId = (datapointType == DeviceChannelDatapointType.Color
				? possibleDeviceChannels.First().Device.Channels
				: possibleDeviceChannels)
			.Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer || dc.Type == DeviceChannelTypeEnum.ClimateControl)
			.Select(dc =>
			{
				// A channel without a datapoint of this type yields null, and FirstOrDefault then
				// skips it; if every channel yields null the result becomes 0.
				var dataPoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType);
				return dataPoint?.IseId;
			}).FirstOrDefault(iseId => iseId.HasValue) ?? 0;
		return iseId;
	}

	/// <summary>
	/// Adds power, HSB colour and brightness controllers to the default set, each with the same two
	/// true flags; the operatable channels argument is not used.
	/// </summary>
	public override List<DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities.Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels)
	{
		return CapabilityFactory.DefaultCapabilities().Include(
			CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerController, null, true, true, default(AlexaInterfaceCapabilityName)),
			CapabilityFactory.Capability(AlexaSmartHomeInterface.ColorController, null, true, true, AlexaInterfaceCapabilityName.hue_saturation_brightness),
			CapabilityFactory.Capability(AlexaSmartHomeInterface.BrightnessController, null, true, true, AlexaInterfaceCapabilityName.brightness)
		);
	}

	/// <summary>
	/// A setColor action also triggers a setPercentage action whose value is treated as brightness;
	/// any other action gets an empty sequence.
	/// </summary>
	public override IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction)
	{
		var MyList = new List<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)>();
		if (deviceAction == HomematicDeviceActionEnum.setColor)
		{
			MyList.Add((HomematicDeviceActionEnum.setPercentage, HomematicDeviceActionValueType.Brightness));
		}
		return MyList;
	}


	/// <summary>
	/// A brightness value is put into the SetPercentageValue template "{0}" by TryFormat; values of
	/// any other type are returned unchanged.
	/// </summary>
	public override string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat)
	{
		return valueType switch
		{
			HomematicDeviceActionValueType.Brightness => SetPercentageValue.TryFormat(valueToFormat),
			_ => valueToFormat,
		};
	}

	/// <summary>
	/// Only the hue comes from the device: the raw value times 1.8, so 100 becomes 180 and 200, the
	/// colour maximum, becomes 360. Saturation and brightness are always 1.
	/// </summary>
	private HsbColor GetHsbColor(double homematicHueValue)
	{
		var conversionHSV = homematicHueValue * 1.8; // https://community.openhab.org/t/homematic-winkey-hm-sec-key-3rd-gen/29473/32
		var conversionS = 1d;
		var conversionB = 1d;

		return new HsbColor()
		{
			Hue = conversionHSV,
			Saturation = conversionS,
			Brightness = conversionB
		};

	}

	/// <summary>
	/// After any request except a state query, the action state is refreshed from the first Level
	/// datapoint found by FirstDatapointOfType, named "LEVEL" and typed "double".
	/// </summary>
	public override void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction, List<Channel> deviceChannels)
	{
		switch (deviceAction.DeviceActionRequest)
		{
			case HomematicDeviceActionRequestEnum.QueryStateRequest:
				break;
			default:
				deviceAction.UpdateDeviceActionState(FirstDatapointOfType
					, deviceChannels
					, DeviceChannelDatapointType.Level, "LEVEL", "double");
				break;
		}
	}

	public override IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels)
	{
		return Enumerable.Empty<AdditionalDeviceAction>();
	}

	/// <summary>
	/// Each handled request adds three properties: power, brightness and colour. A property either
	/// carries a fixed value or a datapoint IseId together with a converter for the raw datapoint
	/// value. Requests not listed return an empty list.
	/// </summary>
	public override List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase)
	{
		var ret = new List<ReportProperty>();
		var dar = deviceAction.DeviceActionRequest;

		switch (dar)
		{
			case HomematicDeviceActionRequestEnum.TurnOnRequest:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(string), typeof(string)));
					// The level is read as a 0 to 1 decimal and scaled to a whole percent, for
					// example 0.75 becomes 75. Convert.ToInt32 rounds, so 0.755 gives 75.5, which
					// becomes 76.
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.TurnOffRequest:
				{
					// Turning off reports a fixed OFF and brightness 0 rather than reading the
					// level; colour is still read from the device.
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", "OFF", typeof(string), typeof(string)));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", 0, typeof(int), typeof(int)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.SetColorRequest:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", "ON", typeof(string), typeof(string)));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.SetPercentageRequest:
				{
					// Power state comes from the level: any value above 0 reports ON, for example
					// 0.01 gives ON, and exactly 0 gives OFF.
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > 0M ? "ON" : "OFF"));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.IncrementPercentageRequest:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > 0M ? "ON" : "OFF"));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.DecrementPercentageRequest:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > 0M ? "ON" : "OFF"));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.ProActivelyReport:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > 0M ? "ON" : "OFF"));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			case HomematicDeviceActionRequestEnum.QueryStateRequest:
				{
					ret.Add(new(dar, AlexaSmartHomeInterface.PowerController, "powerState", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(string), typeof(decimal), o => (decimal)o > 0M ? "ON" : "OFF"));
					ret.Add(new(dar, AlexaSmartHomeInterface.BrightnessController, "brightness", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Level), typeof(int), typeof(decimal), o => Convert.ToInt32((decimal)o * 100)));
					ret.Add(new(dar, AlexaSmartHomeInterface.ColorController, "color", DeviceChannelIseId(deviceChannels, DeviceChannelDatapointType.Color), typeof(HsbColor), typeof(double), o => GetHsbColor((double)o)));
				}
				break;
			default:
				break;
		}
		return ret;
	}

	/// <summary>
	/// Passed as a delegate to UpdateDeviceActionState. Returns the first datapoint of the given
	/// type that has an IseId on a climate-control or dimmer channel, or null if there is none.
	/// </summary>
	private Datapoint FirstDatapointOfType(IEnumerable<Channel> deviceChannels, DeviceChannelDatapointType datapointType)
	{
		return deviceChannels
			.Where(dc => dc.Type is DeviceChannelTypeEnum.ClimateControl or DeviceChannelTypeEnum.Dimmer)
			.Select(dc => dc.Datapoints.FirstOrDefault(dp => dp.Type == datapointType)).FirstOrDefault(dp => dp?.IseId != null);
	}

	public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
	{
		var operatableChannels = new List<OperatableChannel>();
		// The low-battery datapoint can come from any channel, with 0 meaning absent; it is
		// attached only to the first operatable channel built, because it is cleared after use.
		var lowBatIseId = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery)?.IseId ?? 0;
		// Reset before scanning so that a flag from an earlier device does not change TurnOnValue
		// for this one.
		HasOldLevel = false;
		deviceChannels
			.Where(dc => dc.Type == DeviceChannelTypeEnum.Dimmer || dc.Type == DeviceChannelTypeEnum.ClimateControl)
			.ToList().ForEach(dc =>
			{
				var name = MainChannelIndex == -1 ? dc.Name : deviceChannels.First(devChannel => devChannel.Index == MainChannelIndex && dc.Type == DeviceChannelTypeEnum.Dimmer || dc.Type == DeviceChannelTypeEnum.ClimateControl).Name;
				// The flag stays set for the rest of the scan. A later channel without its own
				// OldLevel then gets a null withBrigtnessLevel and falls back to its level ID for
				// turnOn.
				HasOldLevel |= dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.OldLevel) is not null;
				var withBrigtnessLevel = HasOldLevel
					? dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.OldLevel)
					: dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
				var brightnessLevel = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
				var hsbDatapoint = dc.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Color);

				// When a main index is set, a channel with colour but no level adds its colour ID
				// to the entry already built for the main channel. That channel must therefore
				// appear earlier in the list; if it does not, nothing is added. Dictionary.Add
				// throws if a second such channel adds setColor to the same entry.
				if (brightnessLevel is null && hsbDatapoint is not null && MainChannelIndex != -1)
				{
					var oc = operatableChannels.FirstOrDefault(oc => oc.ChannelIndex == MainChannelIndex);
					if (oc is not null)
					{
						oc.Actions.Add(OperationDatapointNameEnum.setColor);
						oc.OperationDatapointIseIds.Add(OperationDatapointNameEnum.setColor, hsbDatapoint.IseId);
					}
					return;
				}
				// A channel with no level datapoint and no colour to merge produces no entry.
				if (brightnessLevel is null) return;
				var toggleIseId = brightnessLevel.IseId;
				// turnOn targets the OldLevel datapoint when this channel has one; every other
				// action uses the level datapoint.
				var turnOnIseId = withBrigtnessLevel?.IseId ?? toggleIseId;
				// queryOnOffState is mapped to the level ID even though it is not in Actions, so
				// state queries can find a datapoint.
				var operatableChannel = new OperatableChannel
				{
					ChannelIndex = dc.Index,
					IgnoreChannel = dc.IgnoreChannel,
					ChannelIseId = dc.IseId,
					Device = dc.Device,
					ApplianceId = dc.Address?.CleanApplianceId() ?? "",
					FriendlyName = name,
					FriendlyDescription = $"Gerät: {name}",
					Actions = new List<OperationDatapointNameEnum>()
					{
						OperationDatapointNameEnum.turnOn,
						OperationDatapointNameEnum.turnOff,
						OperationDatapointNameEnum.setPercentage,
						OperationDatapointNameEnum.incrementPercentage,
						OperationDatapointNameEnum.decrementPercentage
					},
					OperationDatapointIseIds = new Dictionary<OperationDatapointNameEnum, int>()
					{
						{OperationDatapointNameEnum.turnOn, HasOldLevel ? turnOnIseId : toggleIseId},
						{OperationDatapointNameEnum.turnOff, toggleIseId},
						{OperationDatapointNameEnum.setPercentage, toggleIseId},
						{OperationDatapointNameEnum.incrementPercentage, toggleIseId},
						{OperationDatapointNameEnum.decrementPercentage, toggleIseId},
						{OperationDatapointNameEnum.queryOnOffState, toggleIseId}
					},
					Scopes = dc.Scopes,
					Rooms = dc.Rooms,
					Trades = dc.Trades,
					CustomCommandSequences = dc.CustomCommandSequences,
				};
				// Attach low battery once and clear it, so that later channels of the same device
				// do not repeat it.
				if (lowBatIseId != 0)
				{
					operatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
					lowBatIseId = 0;
				}
				// The original command of each custom sequence is added to Actions only if it is
				// not already there. TryAdd maps it to -1 unless the command already has an ID,
				// for example turnOn keeps its real datapoint.
				foreach (var seq in operatableChannel.CustomCommandSequences)
				{
					var actions = operatableChannel.Actions;
					if (!actions.Contains(seq.OriginalCommand))
					{
						actions.Add(seq.OriginalCommand);
					}
					operatableChannel.OperationDatapointIseIds.TryAdd(seq.OriginalCommand, -1);
				}
				operatableChannels.Add(operatableChannel);
			});
		// The list is empty when no channel has a level datapoint.
		return operatableChannels;
	}
}
