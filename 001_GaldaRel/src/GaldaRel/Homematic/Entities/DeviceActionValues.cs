using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaldaRel.Enums;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Models;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Homematic.Entities;

/// <summary>
/// The values of a device action per ise id of the operation datapoints: the values in the state list,
/// the old values read from the CCU and the new values to set.
/// </summary>
public class DeviceActionValues
{
    /// <summary>
    /// The keys are the registered operation datapoints. SaveNewValues(decimal) and
    /// CalculateNewValues change only keys already present, so SaveNewValue must run first.
    /// </summary>
    private readonly Dictionary<int, string> _newValues = new();
    private readonly Dictionary<int, decimal> _oldValues = new();
    private readonly Dictionary<int, string> _statelistValues = new();
    /// <summary>
    /// Registered initial values are not sent. Until a setter or the calculation marks them as set,
    /// GetNewDeviceValues is empty and AutoCorrectValues does nothing.
    /// </summary>
    private bool _newValuesSet;

    /// <summary>
    /// The error that occurred while reading or calculating the values.
    /// </summary>
    public DeviceActionResultEnum DeviceActionError { get; set; } = DeviceActionResultEnum.None;

    /// <summary>
    /// Registers an operation datapoint with its initial new value.
    /// </summary>
    public void SaveNewValue(int iseId, decimal value)
    {
        _newValues[iseId] = value.HmStringValue();
    }

    /// <summary>
    /// Sets the new value of all operation datapoints.
    /// </summary>
    public void SaveNewValues(decimal value)
    {
        foreach (int iseId in _newValues.Keys.ToList())
        {
            _newValues[iseId] = value.HmStringValue();
        }

        _newValuesSet = true;
    }

    /// <summary>
    /// Sets the new values per ise id.
    /// </summary>
    public void SaveNewValues(Dictionary<int, string> values)
    {
        foreach ((int iseId, string value) in values)
        {
            _newValues[iseId] = value;
        }

        _newValuesSet = true;
    }

    /// <summary>
    /// Keeps the values of the state list of the gateway.
    /// </summary>
    public void SaveStatelistValues(Dictionary<int, string> values)
    {
        foreach ((int iseId, string value) in values)
        {
            _statelistValues[iseId] = value;
        }
    }

    /// <summary>
    /// Keeps a value read from the CCU before the action.
    /// </summary>
    public void SaveOldValue(int iseId, decimal value)
    {
        _oldValues[iseId] = value;
    }

    /// <summary>
    /// The new values the action sets, per ise id (empty while the action sets none).
    /// </summary>
    public Dictionary<int, string> GetNewDeviceValues()
    {
        return _newValuesSet ? new Dictionary<int, string>(_newValues) : new Dictionary<int, string>();
    }

    /// <summary>
    /// The value to set on an ise id, in Homematic notation.
    /// </summary>
    public string GetHomematicSetValue(int iseId)
    {
        return _newValues.TryGetValue(iseId, out string value) ? value : string.Empty;
    }

    /// <summary>
    /// Calculates the new values from the old ones (read from the CCU, else from the state list).
    /// </summary>
    /// <param name="value">The value to add or subtract, already in Homematic units.</param>
    /// <param name="calculationMode">By value or by percent; the value is already divided accordingly.</param>
    /// <param name="calculationOperation">Add or subtract.</param>
    public void CalculateNewValues(decimal value, NewValueCalculationModeEnum calculationMode, NewValueCalculationOperationEnum calculationOperation)
    {
        // With no registered datapoint there is nothing to calculate, and the values stay unset.
        if (!_newValues.Any())
        {
            DeviceActionError = DeviceActionResultEnum.UnsupportedOperation;
            return;
        }

        foreach (int iseId in _newValues.Keys.ToList())
        {
            // The old value is taken from the CCU read first, then parsed from the state list, and
            // is zero when neither has it. For example, old 0.5 with value 0.1 and Subtract gives
            // 0.4. An ise id with no source starts from 0, so Subtract gives -0.1.
            decimal oldValue = _oldValues.TryGetValue(iseId, out decimal readValue) ? readValue
                             : _statelistValues.TryGetValue(iseId, out string statelistValue) && TryParse(statelistValue, out decimal parsed) ? parsed
                             : decimal.Zero;

            decimal newValue = calculationOperation == NewValueCalculationOperationEnum.Subtract ? oldValue - value : oldValue + value;
            _newValues[iseId] = newValue.HmStringValue();
        }

        _newValuesSet = true;
    }

    /// <summary>
    /// Checks the new values against the range of the attribute and corrects them if allowed.
    /// </summary>
    public void AutoCorrectValues(DeviceAction parameter, HomematicPropertyAttribute propertyAttribute, decimal minValue, decimal maxValue, bool autoCorrectValueRange,
                                  OperateOnDeviceResult operateOnDeviceResult, NewValueAutoCorrectionModeEnum newValueCorrectionMode)
    {
        if (!_newValuesSet)
        {
            return;
        }

        foreach ((int iseId, string value) in _newValues.ToList())
        {
            // Both bounds are inclusive. A value that does not parse is left as it is.
            if (!TryParse(value, out decimal newValue) || (newValue >= minValue && newValue <= maxValue))
            {
                continue;
            }

            // The first value that may not be corrected stops the loop with ValueOutOfRange.
            // Values already corrected earlier in this loop stay corrected, and DeviceActionError
            // is left unchanged.
            if (!autoCorrectValueRange || newValueCorrectionMode == NewValueAutoCorrectionModeEnum.None)
            {
                parameter.Logger?.LogWarning("Value {Value} of ise id {IseId} out of range [{Min}..{Max}] of {Attribute}", value, iseId, minValue, maxValue, propertyAttribute?.Name);
                operateOnDeviceResult.Result = DeviceActionResultEnum.ValueOutOfRange;
                operateOnDeviceResult.ErrorMinimumValue = minValue;
                operateOnDeviceResult.ErrorMaximumValue = maxValue;
                return;
            }

            // Apart from ToMin and ToMax, every mode clamps to the bound that was crossed. With
            // range 0..1, 1.2 becomes 1 and -0.1 becomes 0.
            decimal correctedValue = newValueCorrectionMode switch
            {
                NewValueAutoCorrectionModeEnum.ToMin => minValue,
                NewValueAutoCorrectionModeEnum.ToMax => maxValue,
                _ => newValue < minValue ? minValue : maxValue
            };

            parameter.Logger?.LogTrace("Value {Value} of ise id {IseId} corrected to {Corrected}", value, iseId, correctedValue);
            _newValues[iseId] = correctedValue.HmStringValue();
        }
    }

    private static bool TryParse(string value, out decimal result)
        => decimal.TryParse(value?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out result);
}
