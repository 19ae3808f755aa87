/*
 * Supplies the abstract base attribute that describes how a Homematic device is presented and
 * operated through Alexa. Subclasses provide the capability flags, command values, value ranges,
 * channel selection, capabilities and report properties, and the base adds a cached summary and
 * category selection on top of them. GetPropertyInfo copies some of the flags and values into a
 * DevicePropertyInfo that is built once per attribute instance. GetApplianceCategories and
 * GetDisplayCategories follow one scheme: map each of a channel's trades through the client
 * configuration to a category and keep the highest. They then drop from the subclass's list the
 * categories that this winner excludes, and append the winner if it is missing. Virtual members
 * with empty defaults let subclasses opt into modes, toggles, color values and state-list updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaRel.Homematic.Entities.Attributes.Base;

/// <summary>
/// Subclasses fill in every abstract member below, and the concrete members here only read them, so
/// their results follow directly from what a subclass returns.
/// </summary>
public abstract class HomematicPropertyAttribute : Attribute
{
    /// <summary>
    /// Cache for GetPropertyInfo; it is null until the first call, and that same instance is
    /// returned on every later call.
    /// </summary>
    private DevicePropertyInfo _propertyInfo;

    /// <summary>
    /// GetPropertyInfo copies some of these abstract flags and values into DevicePropertyInfo, and
    /// CanTurnOn, CanTurnOff and CanTurnOnWithLevel also feed CanOperate.
    /// </summary>
    public abstract bool CanQueryValue { get; }
    public abstract bool HandlesMultipleChannels { get; }
    public abstract ThermostateDeviceTypeEnum ThermostateDeviceType { get; }
    public abstract bool CanTurnOn { get; }
    public abstract bool CanTurnOff { get; }
    public abstract bool CanTurnOnWithLevel { get; }
    public abstract bool CanIncrementLevel { get; }
    public abstract bool CanDecrementLevel { get; }
    public abstract bool CanSetTemperature { get; }
    public abstract bool CanIncrementTemperature { get; }
    public abstract bool CanDecrementTemperature { get; }
    public abstract bool CanBoostTemperature { get; }
    public abstract DeviceLevelParameterTypeEnum DeviceLevelParameterType { get; }
    public abstract string TurnOnValue { get; }
    public abstract string AutoModeValue { get; }
    public abstract string QueryOffStateValue { get; }
    public abstract string ManuModeValue { get; }
    public abstract string TurnOffValue { get; }
    public abstract string TurnOnWithLevelValue { get; }
    public abstract string SetTargetTemperatureValue { get; }
    public abstract string SetPercentageValue { get; }
    public abstract string SetColorTemperatureValue { get; }
    public abstract string SetColorValue { get; }
    /// <summary>
    /// Both limits take the request as input, so one attribute can report a different range for
    /// each kind of action.
    /// </summary>
    public abstract decimal MinimumValue(HomematicDeviceActionRequestEnum deviceRequest);
    public abstract decimal MaximumValue(HomematicDeviceActionRequestEnum deviceRequest);
    public abstract string Name { get; }
    /// <summary>
    /// These two lists are the starting point for GetDisplayCategories and GetApplianceCategories,
    /// which filter them and may append to them.
    /// </summary>
    public abstract List<AlexaSmartHomeDeviceDisplayCategory> DisplayCategories { get; }
    public abstract List<AlexaSmartHomeApplianceCategory> ApplianceCategories { get; }
    public abstract IEnumerable<AdditionalDeviceAction> AdditionalDeviceActions(DeviceAction deviceAction, List<Channel> deviceChannels);
    public abstract List<ReportProperty> GetReportPropertiesOnAction(DeviceAction deviceAction, List<Channel> deviceChannels, string eventBase);
    public abstract List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config);
    public abstract List<Channel> GetValidChannels(List<Channel> devChannels, HConnectClientConfiguration config);
    public abstract List<Capability> GetCapabilities(IEnumerable<OperatableChannel> operatableChannels);
    public abstract IEnumerable<(HomematicDeviceActionEnum DeviceAction, HomematicDeviceActionValueType ValueType)> GetAdditionalDeviceActions(HomematicDeviceActionEnum deviceAction);
    public abstract string FormatAdditionalDeviceActionValue(HomematicDeviceActionValueType valueType, string valueToFormat);

    /// <summary>
    /// True when at least one of the three on commands or the off command is supported; a subclass
    /// whose only true flag is CanTurnOnWithLevel still counts as operable.
    /// </summary>
    public bool CanOperate => CanTurnOn || CanTurnOff || CanTurnOnWithLevel;

    /// <summary>
    /// Keyed by the winning category in GetDisplayCategories: when that category wins, the listed
    /// categories are dropped from DisplayCategories. For example, a Light channel loses
    /// SceneTrigger, SmartLock, SmartPlug and Switch. As an expression-bodied property it builds a
    /// fresh dictionary on each access, and categories without a key, such as Other, remove
    /// nothing.
    /// </summary>
    private static Dictionary<AlexaSmartHomeDeviceDisplayCategory, List<AlexaSmartHomeDeviceDisplayCategory>> PossibleDisplayCategoriesToRemove
        => new()
           {
               {
                   AlexaSmartHomeDeviceDisplayCategory.InteriorBlind, new List<AlexaSmartHomeDeviceDisplayCategory>
                                                                      {
                                                                          AlexaSmartHomeDeviceDisplayCategory.SmartPlug,
                                                                      }
               },
               {
                   AlexaSmartHomeDeviceDisplayCategory.Light, new List<AlexaSmartHomeDeviceDisplayCategory>
                                                              {
                                                                  AlexaSmartHomeDeviceDisplayCategory.SceneTrigger,
                                                                  AlexaSmartHomeDeviceDisplayCategory.SmartLock,
                                                                  AlexaSmartHomeDeviceDisplayCategory.SmartPlug,
                                                                  AlexaSmartHomeDeviceDisplayCategory.Switch,
                                                              }
               },
               {
                   AlexaSmartHomeDeviceDisplayCategory.Thermostat, new List<AlexaSmartHomeDeviceDisplayCategory>
                                                                   {
                                                                       AlexaSmartHomeDeviceDisplayCategory.SceneTrigger,
                                                                       AlexaSmartHomeDeviceDisplayCategory.SmartLock,
                                                                       AlexaSmartHomeDeviceDisplayCategory.SmartPlug,
                                                                       AlexaSmartHomeDeviceDisplayCategory.Switch,
                                                                   }
               },
               {
                   AlexaSmartHomeDeviceDisplayCategory.SmartPlug, new List<AlexaSmartHomeDeviceDisplayCategory>
                                                                  {
                                                                      AlexaSmartHomeDeviceDisplayCategory.SceneTrigger,
                                                                      AlexaSmartHomeDeviceDisplayCategory.Switch,
                                                                  }
               },
               {
                   AlexaSmartHomeDeviceDisplayCategory.SmartLock, new List<AlexaSmartHomeDeviceDisplayCategory>
                                                                  {
                                                                      AlexaSmartHomeDeviceDisplayCategory.SceneTrigger,
                                                                      AlexaSmartHomeDeviceDisplayCategory.Switch,
                                                                  }
               }
           };

    /// <summary>
    /// Same table as PossibleDisplayCategoriesToRemove but for appliance categories, with the same
    /// keys and removal lists; it is rebuilt on each access and has no entry for None.
    /// </summary>
    private static Dictionary<AlexaSmartHomeApplianceCategory, List<AlexaSmartHomeApplianceCategory>> PossibleApplianceCategoriesToRemove
        => new()
           {
               {
                   AlexaSmartHomeApplianceCategory.InteriorBlind, new List<AlexaSmartHomeApplianceCategory>
                                                                  {
                                                                      AlexaSmartHomeApplianceCategory.SmartPlug,
                                                                  }
               },
               {
                   AlexaSmartHomeApplianceCategory.Light, new List<AlexaSmartHomeApplianceCategory>
                                                          {
                                                              AlexaSmartHomeApplianceCategory.SceneTrigger,
                                                              AlexaSmartHomeApplianceCategory.SmartLock,
                                                              AlexaSmartHomeApplianceCategory.SmartPlug,
                                                              AlexaSmartHomeApplianceCategory.Switch,
                                                          }
               },
               {
                   AlexaSmartHomeApplianceCategory.Thermostat, new List<AlexaSmartHomeApplianceCategory>
                                                               {
                                                                   AlexaSmartHomeApplianceCategory.SceneTrigger,
                                                                   AlexaSmartHomeApplianceCategory.SmartLock,
                                                                   AlexaSmartHomeApplianceCategory.SmartPlug,
                                                                   AlexaSmartHomeApplianceCategory.Switch,
                                                               }
               },
               {
                   AlexaSmartHomeApplianceCategory.SmartPlug, new List<AlexaSmartHomeApplianceCategory>
                                                              {
                                                                  AlexaSmartHomeApplianceCategory.SceneTrigger,
                                                                  AlexaSmartHomeApplianceCategory.Switch,
                                                              }
               },
               {
                   AlexaSmartHomeApplianceCategory.SmartLock, new List<AlexaSmartHomeApplianceCategory>
                                                              {
                                                                  AlexaSmartHomeApplianceCategory.SceneTrigger,
                                                                  AlexaSmartHomeApplianceCategory.Switch,
                                                              }
               }
           };

    /// <summary>
    /// Default for subclasses that define no modes: it returns null for any mode, channel and
    /// action.
    /// </summary>
    public virtual string ModeValue(string mode, OperatableChannel operatableChannel, DeviceAction deviceAction)
    {
        return null;
    }

    /// <summary>
    /// Default returns null for every toggle request and instance; subclasses that support toggles
    /// override it.
    /// </summary>
    public virtual string ToggleValue(HomematicDeviceActionRequestEnum toggleRequest, string instanceName)
    {
        return null;
    }

    /// <summary>
    /// No-op by default, so the channels are left unchanged unless a subclass overrides this.
    /// </summary>
    public virtual void UpdateStatelistAfterDeviceAction(DeviceAction deviceAction, List<Channel> deviceChannels)
    {
    }

    /// <summary>
    /// Default returns a new empty dictionary on each call, so a color produces no channel values
    /// unless a subclass overrides this.
    /// </summary>
    public virtual Dictionary<int, string> ColorValueToIseIdValues(IEnumerable<OperatableChannel> channels, ColorValue colorValue)
    {
        return new Dictionary<int, string>();
    }

    /// <summary>
    /// Builds the DevicePropertyInfo on the first call and reuses it afterwards, so the copied
    /// flags and values reflect what the subclass returned at that moment. PropertyAttribute points
    /// back to this attribute so that anyone holding the info can reach the full attribute.
    /// </summary>
    public DevicePropertyInfo GetPropertyInfo()
    {
        _propertyInfo ??= new DevicePropertyInfo
                          {
                              CanTurnOff = CanTurnOff,
                              CanTurnOn = CanTurnOn,
                              CanTurnOnWithLevel = CanTurnOnWithLevel,
                              TurnOnValue = TurnOnValue,
                              TurnOffValue = TurnOffValue,
                              TurnOnWithLevelValue = TurnOnWithLevelValue,
                              CanOperate = CanOperate,
                              CanQueryValue = CanQueryValue,
                              PropertyAttribute = this
                          };

        return _propertyInfo;
    }

    /// <summary>
    /// Picks the Alexa appliance categories for one channel by combining its trades with the
    /// subclass's ApplianceCategories. Example: if the only mapped trade is Light and
    /// ApplianceCategories returns [Switch, SmartPlug], the Light entry removes both and leaves an
    /// empty list; Light is then appended, giving [Light].
    /// </summary>
    public List<AlexaSmartHomeApplianceCategory> GetApplianceCategories(HConnectClientConfiguration clientConfiguration, OperatableChannel operatableChannel)
    {
        var trades = operatableChannel.Trades;
        // None is the floor: if no trade maps to a category, or there are no trades, None stays
        // the winner, and a None winner is never appended below.
        var maxCategory = AlexaSmartHomeApplianceCategory.None;

        foreach (var t in trades)
        {
            // Trades missing from the configuration's HomematicTradesRevers map are skipped, so
            // they cannot influence the winner.
            if (!clientConfiguration.HomematicTradesRevers.TryGetValue(t, out var tradeItem)) continue;

            // Window, Door, Unknown and unlisted trades give None, so they can never raise the
            // winner above None.
            var tradeCategory = tradeItem switch
                                {
                                    HomematicTradeEnum.Unknown => AlexaSmartHomeApplianceCategory.None,
                                    HomematicTradeEnum.Light => AlexaSmartHomeApplianceCategory.Light,
                                    HomematicTradeEnum.Heater => AlexaSmartHomeApplianceCategory.Thermostat,
                                    HomematicTradeEnum.Socket => AlexaSmartHomeApplianceCategory.SmartPlug,
                                    HomematicTradeEnum.Window => AlexaSmartHomeApplianceCategory.None,
                                    HomematicTradeEnum.Door => AlexaSmartHomeApplianceCategory.None,
                                    HomematicTradeEnum.Louvre => AlexaSmartHomeApplianceCategory.InteriorBlind,
                                    _ => AlexaSmartHomeApplianceCategory.None
                                };

            // The comparison uses the enum's underlying values, so when a channel has several
            // trades, the enum's declaration order decides which category wins.
            if (tradeCategory > maxCategory)
            {
                maxCategory = tradeCategory;
            }
        }


        var possibleApplianceCategories = ApplianceCategories;
        List<AlexaSmartHomeApplianceCategory> reducedApplianceCategories;

        // If the winner has a removal entry, a new filtered list is built and the subclass's list
        // is left untouched.
        if (PossibleApplianceCategoriesToRemove.TryGetValue(maxCategory, out var removeItems))
        {
            reducedApplianceCategories = new List<AlexaSmartHomeApplianceCategory>();

            foreach (var possibleApplianceCategory in possibleApplianceCategories)
            {
                if (!removeItems.Contains(possibleApplianceCategory))
                {
                    reducedApplianceCategories.Add(possibleApplianceCategory);
                }
            }
        }
        else
        {
            // If there is no removal entry (including for None), the list that ApplianceCategories
            // returned is used itself, so the Add below goes into that same list object.
            reducedApplianceCategories = possibleApplianceCategories;
        }


        // Appends the winner only if it is missing and is not None, so no duplicate is added; the
        // result can be empty when no trade mapped and ApplianceCategories is empty.
        if (!reducedApplianceCategories.Contains(maxCategory) && maxCategory != AlexaSmartHomeApplianceCategory.None)
        {
            reducedApplianceCategories.Add(maxCategory);
        }


        return reducedApplianceCategories;
    }

    /// <summary>
    /// Same steps as GetApplianceCategories but for display categories, with Other in place of
    /// None, except that the last step makes sure the result is never empty. Example: if no trade
    /// mapped and DisplayCategories is empty, the winner stays Other, which has no removal entry;
    /// the empty list is then used and Other is appended, giving [Other].
    /// </summary>
    public List<AlexaSmartHomeDeviceDisplayCategory> GetDisplayCategories(HConnectClientConfiguration clientConfiguration, OperatableChannel operatableChannel)
    {
        var trades = operatableChannel.Trades;
        // Other is the floor, but unlike None in GetApplianceCategories it can still be appended
        // below.
        var maxCategory = AlexaSmartHomeDeviceDisplayCategory.Other;

        foreach (var t in trades)
        {
            // Unmapped trade strings are skipped, as in GetApplianceCategories.
            if (!clientConfiguration.HomematicTradesRevers.TryGetValue(t, out var tradeItem)) continue;

            var tradeCategory = tradeItem switch
                                {
                                    HomematicTradeEnum.Unknown => AlexaSmartHomeDeviceDisplayCategory.Other,
                                    HomematicTradeEnum.Light => AlexaSmartHomeDeviceDisplayCategory.Light,
                                    HomematicTradeEnum.Heater => AlexaSmartHomeDeviceDisplayCategory.Thermostat,
                                    HomematicTradeEnum.Socket => AlexaSmartHomeDeviceDisplayCategory.SmartPlug,
                                    HomematicTradeEnum.Window => AlexaSmartHomeDeviceDisplayCategory.Other,
                                    HomematicTradeEnum.Door => AlexaSmartHomeDeviceDisplayCategory.Other,
                                    HomematicTradeEnum.Louvre => AlexaSmartHomeDeviceDisplayCategory.InteriorBlind,
                                    _ => AlexaSmartHomeDeviceDisplayCategory.Other
                                };

            // The winner is the mapped category with the largest underlying enum value.
            if (tradeCategory > maxCategory)
            {
                maxCategory = tradeCategory;
            }
        }


        var possibleDisplayCategories = DisplayCategories;
        List<AlexaSmartHomeDeviceDisplayCategory> reducedDisplayCategories;

        // A winner with a removal entry yields a new filtered list; otherwise the
        // DisplayCategories list itself is reused and may be appended to.
        if (PossibleDisplayCategoriesToRemove.TryGetValue(maxCategory, out var removeItems))
        {
            reducedDisplayCategories = new List<AlexaSmartHomeDeviceDisplayCategory>();

            foreach (var possibleDisplayCategory in possibleDisplayCategories)
            {
                if (!removeItems.Contains(possibleDisplayCategory))
                {
                    reducedDisplayCategories.Add(possibleDisplayCategory);
                }
            }
        }
        else
        {
            reducedDisplayCategories = possibleDisplayCategories;
        }


        // Skipped when the winner is already present, so no duplicate is added.
        if (!reducedDisplayCategories.Contains(maxCategory))
        {
            // Other is appended only to an otherwise empty list, while any other winner is always
            // appended when missing. For example, a Thermostat winner with DisplayCategories
            // [Light] gives [Light, Thermostat].
            if (maxCategory != AlexaSmartHomeDeviceDisplayCategory.Other ||
                !reducedDisplayCategories.Any())
            {
                reducedDisplayCategories.Add(maxCategory);
            }
        }


        return reducedDisplayCategories;
    }
}
