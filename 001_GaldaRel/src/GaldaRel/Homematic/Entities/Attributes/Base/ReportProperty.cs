using GaldaRel.Controllers;
using GaldaRel.Enums;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace GaldaRel.Homematic.Entities.Attributes.Base;

/// <summary>
/// Describes one property that is reported to Alexa after a device action: which interface and name
/// it belongs to, where its value comes from (an ISE id, a fixed value or a precalculated value),
/// and how that value is converted to the reported type.
/// </summary>
public class ReportProperty
{
    private readonly int? _getPropertyValueIseId;

    /// <summary>
    /// Indicates the request that will send a property report to alexa.
    /// </summary>
    public HomematicDeviceActionRequestEnum ReportPropertyOnAction { get; }

    /// <summary>
    /// The type of the event property as it is defined inside of the alexa skill ("StepSpeaker", "BrightnessController"). Will be used
    /// to generate the full alexa event name in the controller. For exmaple wee use value "BrightnessController" in combination with the
    /// action request "SetBrightness" to generate this full alexa event name => "Alexa.BrightnessController.SetBrightnessConfirmation". 
    /// </summary>
    public AlexaSmartHomeInterface AlexaInterface { get; }

    /// <summary>
    /// Instance name of the property. Some properties may be provided per channel like EqualizerController.
    /// In this case instance will probably be "MidRange", "HighRange", "MidRange" or something like that.
    /// </summary>
    public string Instance { get; private set; } = null;

    /// <summary>
    /// The type of the event property as it is defined inside of the alexa skill ("volume", "mute", "bass level"). Will be used
    /// to generate the full alexa event name in the controller. For exmaple we use the value "volume" in combination with the
    /// action request "SetVolume" and the event type "StepSpeaker" to generate this full alexa event name => "Alexa.StepSpeaker.SetVolumeConfirmation". 
    /// </summary>
    public string PropertyName { get; }

    /// <summary>
    /// Unique id of the variable defined inside the RaspberryMatic system.
    /// </summary>
    public int? GetPropertyValueIseId => _getPropertyValueIseId;

    /// <summary>
    /// This value is used to report the property change to alexa.
    /// </summary>
    public object IseValue { get; private set; }

    /// <summary>
    /// This value will be used instead of the IseValue if it is not null.
    /// </summary>
    public object ReportPropertyValueAsFixedValue { get; private set; }

    /// <summary>
    /// The type of the property value as it will be returned to alexa. Only supportetd the following types.
    /// - int
    /// - double
    /// - string
    /// - bool
    /// </summary>
    [JsonIgnore]
    public Type ValueType { get; }

    /// <summary>
    /// The .net type of the value as it comes from the homematic api event handler. Only supported the following types.
    /// - int
    /// - double
    /// - string
    /// - bool
    /// </summary>
    [JsonIgnore]
    public Type IseValueSourceType { get; }

    /// <summary>
    /// An optional value that should be used if present. In this case the IseValue and the ReportPropertyValueAsFixedValue will
    /// not be used. A precalculated values will be used transparently within the response. A calulcation of the response values
    /// should be avoided because they will alaways be transformed in case of IseValue and ReportPropertyValueAsFixedValue (not in
    /// case of precalculated values).
    /// </summary>
    public object PreCalculatedPropertyValue { get; private set; }

    /// <summary>
    /// Indicates a change of the property (volume for example) inside of the homematic system and will be used
    /// to update corresponding alexa element. The IseValue should contain the server internal element value.
    /// </summary>
    public object ValueToReport
    {
        get
        {

            try
            {
                // A precalculated value takes precedence over everything else and is returned
                // without any cast or transform.
                if (PreCalculatedPropertyValue != null)
                {
                    return PreCalculatedPropertyValue;
                }

                // A fixed value takes precedence over IseValue. When neither is set, value is null
                // and the casts below throw, so the getter ends with "0".
                var value = ReportPropertyValueAsFixedValue ?? IseValue;
                object valueAsSourceValue = null;
                object transformedValue = null;

                if (ValueTransformFunction != null)
                {

                    // These are unboxing casts, so the boxed type must match exactly. A boxed int
                    // read as double, for example, throws InvalidCastException.
                    if (IseValueSourceType == typeof(int))
                    {
                        valueAsSourceValue = (int)value;
                    }

                    if (IseValueSourceType == typeof(double))
                    {
                        valueAsSourceValue = (double)value;
                    }

                    if (IseValueSourceType == typeof(decimal))
                    {
                        valueAsSourceValue = (decimal)value;
                    }

                    if (IseValueSourceType == typeof(string))
                    {
                        valueAsSourceValue = (string)value;
                    }

                    if (IseValueSourceType == typeof(bool))
                    {
                        valueAsSourceValue = (bool)value;
                    }

                    // This also runs for any source type not listed above. Casting a boxed
                    // non-string to string throws, and the catch then yields "0".
                    if (valueAsSourceValue == null)
                    {
                        valueAsSourceValue = (string)value;
                    }

                    transformedValue = ValueTransformFunction(valueAsSourceValue);
                }

                // A transform that returns null falls back to the untransformed value, converted
                // by ValueType.
                if (transformedValue != null)
                {
                    if (ValueType == typeof(int))
                    {
                        return (int)transformedValue;
                    }

                    if (ValueType == typeof(double))
                    {
                        return (double)transformedValue;
                    }

                    if (ValueType == typeof(decimal))
                    {
                        return (decimal)transformedValue;
                    }

                    if (ValueType == typeof(string))
                    {
                        return (string)transformedValue;
                    }

                    if (ValueType == typeof(bool))
                    {
                        return (bool)transformedValue;
                    }

                    if (ValueType == typeof(HsbColor))
                    {
                        return (HsbColor)transformedValue;
                    }

                    if (ValueType == typeof(object))
                    {
                        return transformedValue;
                    }

                    // Any ValueType not listed above is reported as the string form of the
                    // transformed value.
                    return transformedValue.ToString();
                }
                else
                {
                    if (ValueType == typeof(int))
                    {
                        return (int)value;
                    }

                    if (ValueType == typeof(double))
                    {
                        return (double)value;
                    }

                    if (ValueType == typeof(decimal))
                    {
                        return (decimal)value;
                    }

                    if (ValueType == typeof(string))
                    {
                        return (string)value;
                    }

                    if (ValueType == typeof(bool))
                    {
                        return (bool)value;
                    }

                    if (ValueType == typeof(object))
                    {
                        return value;
                    }

                    // HsbColor is returned as stored, with no cast.
                    if(ValueType == typeof(HsbColor))
                    {
                        return value;
                    }

                    return value.ToString();
                }
            }
            catch (Exception)
            { 

            }

            // Every failure ends here, whether from a cast, a null value or the transform. The
            // result is always the string "0", never a typed zero, whatever ValueType is.
            return "0";
        }
    }

    /// <summary>
    /// Will be called to set the corresponding IseValue. The value will be converted to the correct type based on the <see cref="IseValueSourceType"/>.
    /// Supported source types are <see cref="int"/>, <see cref="double"/>, <see cref="decimal"/>, <see cref="bool"/>, <see cref="string"/>. Furthermore
    /// the string representation of a bool will be converted to a int instead of a bool ("false" => 0, "true" => 1).
    /// </summary>
    public void SetIseValueFromString(string iseValue)
    {
        // Same conversion without logging and without extra context for log lines.
        SetIseValueFromString(null, "", iseValue);
    }

    /// <summary>
    /// Will be called to set the corresponding IseValue. The value will be converted to the correct type based on the <see cref="IseValueSourceType"/>.
    /// Supported source types are <see cref="int"/>, <see cref="double"/>, <see cref="decimal"/>, <see cref="bool"/>, <see cref="string"/>. Furthermore
    /// the string representation of a bool will be converted to a int instead of a bool ("false" => 0, "true" => 1).
    /// </summary>
    public void SetIseValueFromString(ILogger logger, string additionalInformation, string iseValue, HomematicEvent eventSource = null)
    {
        // IseValue is cleared first, so an empty input or a failed conversion leaves null rather
        // than the previous value.
        IseValue = null;

        if (string.IsNullOrEmpty(iseValue))
        {
            return;
        }

        if (IseValueSourceType == typeof(int))
        {
            logger?.LogTrace("SetIseValue (int) <== {IseValue} [{AdditionalInformation}]", iseValue, additionalInformation);

            // The match ignores case, so "TRUE" or "False" also give 1 or 0 for an int source.
            if (iseValue.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                IseValue = 1;
                return;
            }

            if (iseValue.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                IseValue = 0;
                return;
            }

            try
            {
                // Convert.ToInt32 takes whole numbers only. "1.5" throws, is logged, and leaves
                // IseValue null.
                IseValue = Convert.ToInt32(iseValue);
            }
            catch (Exception)
            {
                logger?.LogError("Unable to set ise value from source '{Source}'. Needs an integer as source (Convert failed). Event: '{EventKey}@{DeviceAddress}'='[{ValueType}]{EventValue}' [{Info}]", 
                    iseValue, eventSource?.EventKey, eventSource?.DeviceAddress, eventSource?.EventValueType, eventSource?.EventValue, additionalInformation);
            }

            return;
        }

        if (IseValueSourceType == typeof(double))
        {
            logger?.LogTrace("SetIseValue (double) <== {IseValue} [{AdditionalInformation}]", iseValue, additionalInformation);

            // The comma becomes a dot so both decimal separators parse with en-GB, where '.' is
            // the decimal point. For example, "21,5" becomes "21.5" and parses to 21.5.
            var convertibleString = iseValue.Replace(',', '.');

            if (!double.TryParse(convertibleString, new CultureInfo("en-GB"), out var converted))
            {
                logger?.LogError("Unable to set ise value from source '{Source}'. Needs a double as source (Parse failed). Event: '{EventKey}@{DeviceAddress}'='[{ValueType}]{EventValue}' [{Info}]", 
                    convertibleString, eventSource?.EventKey, eventSource?.DeviceAddress, eventSource?.EventValueType, eventSource?.EventValue, additionalInformation);
                return;
            }
            
            IseValue = converted;
            return;
        }

        if (IseValueSourceType == typeof(decimal))
        {
            logger?.LogTrace("SetIseValue (decimal) <== {IseValue} [{AdditionalInformation}]", iseValue, additionalInformation);

            var convertibleString = iseValue.Replace(',', '.');

            if (!decimal.TryParse(convertibleString, new CultureInfo("en-GB"), out var converted))
            {
                logger?.LogError("Unable to set ise value from source '{Source}'. Needs a decimal as source (Parse failed). Event: '{EventKey}@{DeviceAddress}'='[{ValueType}]{EventValue}' [{Info}]", 
                    convertibleString, eventSource?.EventKey, eventSource?.DeviceAddress, eventSource?.EventValueType, eventSource?.EventValue, additionalInformation);
                return;
            }

            IseValue = converted;
            return;
        }

        if (IseValueSourceType == typeof(bool))
        {
            logger?.LogTrace("SetIseValue (bool) <== {IseValue} [{AdditionalInformation}]", iseValue, additionalInformation);

            // "0" and "1" are matched exactly. Anything else goes through bool.TryParse, which
            // accepts "true" or "false" in any case.
            switch (iseValue)
            {
                case "0":
                    IseValue = false;
                    break;

                case "1":
                    IseValue = true;
                    break;

                default:
                    {
                        if (!bool.TryParse(iseValue, out var converted))
                        {
                            logger?.LogError("Unable to set ise value from source '{Source}'. Needs a boolean as source (Parse failed). Event: '{EventKey}@{DeviceAddress}'='[{ValueType}]{EventValue}' [{Info}]", 
                                iseValue, eventSource?.EventKey, eventSource?.DeviceAddress, eventSource?.EventValueType, eventSource?.EventValue, additionalInformation);
                            break;
                        }

                        IseValue = converted;
                        break;
                    }
            }

            return;
        }

        if (IseValue != null)
        {
            logger?.LogTrace("SetIseValue (Should not happen) <== {IseValue1} / {IseValue2} [{AdditionalInformation}]", iseValue, IseValue, additionalInformation);
            return;
        }

        // Source types not handled above, including string, store the raw string unchanged and log
        // a warning.
        logger?.LogWarning("SetIseValue (undefined) <== {IseValue} [{AdditionalInformation}]", iseValue, additionalInformation);
        IseValue = iseValue;
    }

    /// <summary>
    /// The value is stored as given. ValueToReport then returns it untransformed whenever it is not
    /// null.
    /// </summary>
    public void SetPreCalculatesPropertyValue(object value)
    {
        PreCalculatedPropertyValue = value;
    }

    /// <summary>
    /// Overrides IseValue as the input for ValueToReport until it is set back to null.
    /// </summary>
    public void SetFixedReportPropertyValue(object value)
    {
        ReportPropertyValueAsFixedValue = value;
    }

    /// <summary>
    /// Null when the fixed-value constructor is used. In that case ValueToReport only casts the
    /// value by ValueType.
    /// </summary>
    private Func<object, object> ValueTransformFunction { get; }

    /// <summary>
    /// Mutates this instance and returns it, so it can be chained right after construction.
    /// </summary>
    public ReportProperty ForInstance(string instance)
    {
        Instance = instance;
        return this;
    }

    /// <summary>
    /// In this report configuration the value will be requested from the homematic system
    /// using the channelId defined inside the device configuration. 
    /// </summary>
    public ReportProperty(HomematicDeviceActionRequestEnum onDeviceAction, AlexaSmartHomeInterface reportInterface, 
        string reportPropertyName, int iseId, Type srcType, Type dstType, Func<object, object> transformFun)
    {
        ReportPropertyOnAction = onDeviceAction;
        AlexaInterface = reportInterface;
        PropertyName = reportPropertyName;
        _getPropertyValueIseId = iseId;
        ReportPropertyValueAsFixedValue = null;
        // srcType becomes the reported ValueType and dstType becomes IseValueSourceType. The
        // transform receives a value of dstType and must return a value castable to srcType.
        ValueType = srcType;
        IseValueSourceType = dstType;
        ValueTransformFunction = transformFun;
    }

    /// <summary>
    /// In this report configuration the value will be provided as a constant value.
    /// </summary>
    public ReportProperty(HomematicDeviceActionRequestEnum onDeviceAction, AlexaSmartHomeInterface reportInterface,
        string reportPropertyName, object reportFixedValue, Type valueType, Type iseValueSourceType)
    {
        ReportPropertyOnAction = onDeviceAction;
        AlexaInterface = reportInterface;
        PropertyName = reportPropertyName;
        _getPropertyValueIseId = null;
        // No ISE id and no transform are set. The fixed value must already be boxed as ValueType,
        // or ValueToReport returns "0".
        ReportPropertyValueAsFixedValue = reportFixedValue;
        ValueType = valueType;
        IseValueSourceType = iseValueSourceType;
    }
}
