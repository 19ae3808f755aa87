/*
 * Translates an AlexaResultName into the name string used in a response, choosing between two
 * naming schemes by payload version. Only the exact string "3" selects the upper-case v3 error
 * codes, "Discover.Response" or a property name for confirmations. Any other value, including null
 * or "3.0", yields the legacy name. The Homematic query results ignore the version, and any value
 * without a case falls through to "InvalidResponse".
 */
namespace GaldaRel.Models
{
    public static class AlexaResultNameExtensions
    {
        /// <summary>
        /// payloadVersion is compared with == as an ordinal string match, so a null argument is
        /// allowed and simply takes the legacy branch.
        /// </summary>
        public static string ToResponseString(this AlexaResultName name, string payloadVersion)
        {
            switch (name)
            {
                case AlexaResultName.TargetOfflineError:
                    return payloadVersion == "3" ? "ENDPOINT_UNREACHABLE" : "TargetOfflineError";

                case AlexaResultName.BridgeOfflineError:
                    return payloadVersion == "3" ? "BRIDGE_UNREACHABLE" : "BridgeOfflineError";

                case AlexaResultName.NoSuchTargetError:
                    return payloadVersion == "3" ? "NO_SUCH_ENDPOINT" : "NoSuchTargetError";

                // Under version 3 the mapping is not one-to-one. This case and
                // UnsupportedOperationError both give NOT_SUPPORTED_IN_CURRENT_MODE, and
                // UnsupportedTargetSettingError shares VALUE_OUT_OF_RANGE with
                // ValueOutOfRangeError, so a v3 string cannot be mapped back to a single enum
                // member.
                case AlexaResultName.UnsupportedTargetError:
                    return payloadVersion == "3" ? "NOT_SUPPORTED_IN_CURRENT_MODE" : "UnsupportedTargetError";

                case AlexaResultName.InvalidAccessTokenError:
                    return payloadVersion == "3" ? "INVALID_AUTHORIZATION_CREDENTIAL" : "InvalidAccessTokenError";

                case AlexaResultName.UnsupportedTargetSettingError:
                    return payloadVersion == "3" ? "VALUE_OUT_OF_RANGE" : "UnsupportedTargetSettingError";

                case AlexaResultName.UnsupportedOperationError:
                    return payloadVersion == "3" ? "NOT_SUPPORTED_IN_CURRENT_MODE" : "UnsupportedOperationError";

                case AlexaResultName.DriverInternalError:
                    return payloadVersion == "3" ? "INTERNAL_ERROR" : "DriverInternalError";

                case AlexaResultName.ValueOutOfRangeError:
                    return payloadVersion == "3" ? "VALUE_OUT_OF_RANGE" : "ValueOutOfRangeError";

                case AlexaResultName.DiscoverAppliances:
                    return payloadVersion == "3" ? "Discover.Response" : "DiscoverAppliancesResponse";

                // For version 3 a confirmation becomes the name of the changed property rather
                // than an event name. TurnOn and TurnOff both give powerState, the three
                // temperature cases give targetSetpoint, and the three percentage cases give
                // powerLevel.
                case AlexaResultName.TurnOnConfirmation:
                    return payloadVersion == "3" ? "powerState" : "TurnOnConfirmation";

                case AlexaResultName.TurnOffConfirmation:
                    return payloadVersion == "3" ? "powerState" : "TurnOffConfirmation";

                case AlexaResultName.SetTargetTemperatureConfirmation:
                    return payloadVersion == "3" ? "targetSetpoint" : "SetTargetTemperatureConfirmation";

                case AlexaResultName.IncrementTargetTemperatureConfirmation:
                    return payloadVersion == "3" ? "targetSetpoint" : "IncrementTargetTemperatureConfirmation";

                case AlexaResultName.DecrementTargetTemperatureConfirmation:
                    return payloadVersion == "3" ? "targetSetpoint" : "DecrementTargetTemperatureConfirmation";

                case AlexaResultName.SetPercentageConfirmation:
                    return payloadVersion == "3" ? "powerLevel" : "SetPercentageConfirmation";

                case AlexaResultName.SetColorTemperatureConfirmation:
                    return payloadVersion == "3" ? "colorTemperatureInKelvin" : "SetColorTemperatureConfirmation";

                case AlexaResultName.IncrementPercentageConfirmation:
                    return payloadVersion == "3" ? "powerLevel" : "IncrementPercentageConfirmation";

                case AlexaResultName.DecrementPercentageConfirmation:
                    return payloadVersion == "3" ? "powerLevel" : "DecrementPercentageConfirmation";

                // The Homematic query results have a single name, which is the same for every
                // payload version.
                case AlexaResultName.GetHomematicChannels:
                    return "GetHomematicChannelsResponse";

                case AlexaResultName.GetHomematicVariables:
                    return "GetHomematicVariablesResponse";

                case AlexaResultName.GetHomematicChannelsIgnoredByRule:
                    return "GetHomematicChannelsIgnoredByRuleResponse";

                case AlexaResultName.GetHomematicChannelsIgnoredNotSupported:
                    return "GetHomematicChannelsIgnoredNotSupportedResponse";
            }

            // Reached for any enum value not listed above, including a value cast from an
            // undefined integer.
            return "InvalidResponse";
        }
    }
}
