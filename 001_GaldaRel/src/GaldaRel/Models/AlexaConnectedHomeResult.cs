/*
 * Builds the JSON strings the gateway sends back for Alexa smart home requests: control
 * confirmations, state reports, error replies and discovery or listing replies. Most control and
 * error methods pass an AlexaResultName to DefaultConnectedHomeControlResult, which picks the
 * directive name and returns an AlexaDefaultConnectedHomeResult that the method serializes. The
 * temperature and out-of-range methods branch on requestValues.PayloadVersion. A version of
 * exactly "3" takes that shared path, while any other value builds a flat header-and-payload
 * anonymous object whose header comes from DefaultConnectedHomeControlResultHeader. Discovery and
 * listing methods pair a discovery header with the given list and serialize it with
 * Newtonsoft.Json. The class has no fields, so nothing is kept between calls.
 */
using GaldaRel.Controllers;
using GaldaRel.Extensions;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Homematic.Entities.Attributes;
using GaldaRel.Homematic.Entities.Attributes.Base;
using GaldaRel.Models.Channels;
using GaldaRel.Models.Controller;
using GaldaRel.Models.Smarthome.Entertainment.Models;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.Amazon.Alexa.Models.Events.Interfaces;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GaldaRel.Models
{
    /// <summary>
    /// Static factory without fields. Each public method returns a finished response string, except
    /// AlexaResponse_HeaderPayload, which returns an envelope object for the caller to serialize.
    /// </summary>
    public static class AlexaConnectedHomeResult
    {
        #region --- Helpers ---

        /// <summary>
        /// Builds the header for a V2 control response, and that header always carries payload
        /// version "2". It throws ArgumentException when the request says "3", so a V3 request
        /// cannot get a V2-shaped reply. Each caller in this class checks for "3" and returns
        /// through the V3 path before it reaches this helper.
        /// </summary>
        private static AlexaResultHeader DefaultConnectedHomeControlResultHeader(AlexaResultName name, AlexaRequestValues requestValues)
        {
            if (requestValues.PayloadVersion == "3")
                throw new ArgumentException("Payloadversion is 3 but Gateway tried to return a V2 response");

            return new AlexaResultHeader(AlexaResultNamespace.AlexaConnectedHomeControl, name, "2");
        }

        /// <summary>
        /// Discovery header. Unlike the control header, the version is passed through without a
        /// check, so DeviceDiscoveryConfirmation can emit whatever model.ApiVersion holds. The
        /// listing methods fix it at "2".
        /// </summary>
        private static AlexaResultHeader DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName name, string payloadVersion)
        {
            return new AlexaResultHeader(AlexaResultNamespace.AlexaConnectedHomeDiscovery, name, payloadVersion);
        }

        /// <summary>
        /// Shared V3 builder for control replies. A confirmation name yields a Response,
        /// StateReport or DeferredResponse directive, with the report properties as context and an
        /// empty payload. One of the nine error names yields an ErrorResponse with no context and a
        /// payload holding type and message. The header version is always "3", and each call gets a
        /// fresh random message id. For error names reportProperties is never read, which is why
        /// the error methods can pass an empty sequence.
        /// </summary>
        private static AlexaDefaultConnectedHomeResult DefaultConnectedHomeControlResult(AlexaResultName v2NameOrV3Error, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, string additionalErrorMessage = null)
        {
            // Starts empty so that the error branch, which never fills it, still leaves a defined
            // value behind.
            IEnumerable<AlexaResponseReportProperties> alexaResponseReportProperties = Enumerable.Empty<AlexaResponseReportProperties>();
            AlexaDirectiveHeader alexaDirectiveHeader;

            //Create reportProperties and Alexa OperationHeader based on the AlexaResultName
            bool isV3Error = false;
            // Maps the result name to an Alexa directive name. The nine error names map to
            // ErrorResponse, and QueryStateConfirmation and DeferredQueryStateResponse map to
            // StateReport. DeferredResponse maps to DeferredResponse, and every other name maps to
            // Response. All branches share namespace Alexa and version "3".
            switch (v2NameOrV3Error)
            {
                //V2 ResponseType ErrorResponse
                case AlexaResultName.ValueOutOfRangeError:
                case AlexaResultName.NoSuchTargetError:
                case AlexaResultName.TargetOfflineError:
                case AlexaResultName.BridgeOfflineError:
                case AlexaResultName.InvalidAccessTokenError:
                case AlexaResultName.UnsupportedTargetSettingError:
                case AlexaResultName.UnsupportedTargetError:
                case AlexaResultName.UnsupportedOperationError:
                case AlexaResultName.DriverInternalError:
                    {
                        // The correlation token is copied from the request so the reply can be
                        // matched to its directive. If the request had no directive header, the
                        // null-conditional leaves the token null instead of throwing.
                        alexaDirectiveHeader = new AlexaDirectiveHeader()
                        {
                            DirectiveNamespace = "Alexa",
                            DirectiveName = "ErrorResponse",
                            PayloadVersion = "3",
                            MessageId = Guid.NewGuid().ToString(),
                            CorrelationToken = requestValues.AlexaDirectiveHeader?.CorrelationToken
                        };
                        // Marks the error path so the result below is built without a context.
                        isV3Error = true;
                        break;
                    }
                case AlexaResultName.QueryStateConfirmation:
                    {
                        // A state report carries the current property values as context, built
                        // from the passed properties.
                        alexaResponseReportProperties = reportProperties.CreateReportProperties(0);

                        alexaDirectiveHeader = new AlexaDirectiveHeader()
                        {
                            DirectiveNamespace = "Alexa",
                            DirectiveName = "StateReport",
                            PayloadVersion = "3",
                            MessageId = Guid.NewGuid().ToString(),
                            CorrelationToken = requestValues.AlexaDirectiveHeader?.CorrelationToken
                        };
                        break;
                    }
                case AlexaResultName.DeferredResponse:
                    {
                        // A deferred reply still gets the property context, just like a normal
                        // Response.
                        alexaResponseReportProperties = reportProperties.CreateReportProperties(0);

                        alexaDirectiveHeader = new AlexaDirectiveHeader()
                        {
                            DirectiveNamespace = "Alexa",
                            DirectiveName = "DeferredResponse",
                            PayloadVersion = "3",
                            MessageId = Guid.NewGuid().ToString(),
                            CorrelationToken = requestValues.AlexaDirectiveHeader?.CorrelationToken
                        };
                        break;
                    }
                // Produces the same StateReport header as QueryStateConfirmation. The two names
                // lead to identical output here.
                case AlexaResultName.DeferredQueryStateResponse:
                    {
                        alexaResponseReportProperties = reportProperties.CreateReportProperties(0);

                        alexaDirectiveHeader = new AlexaDirectiveHeader()
                        {
                            DirectiveNamespace = "Alexa",
                            DirectiveName = "StateReport",
                            PayloadVersion = "3",
                            MessageId = Guid.NewGuid().ToString(),
                            CorrelationToken = requestValues.AlexaDirectiveHeader?.CorrelationToken
                        };
                        break;
                    }
                // Covers every name not listed above, including all the Set, Turn, ChangeChannel,
                // Increment and Decrement confirmations. Any newly added AlexaResultName therefore
                // turns into a plain Response unless it gets its own case here.
                default:
                    {
                        alexaResponseReportProperties = reportProperties.CreateReportProperties(0);

                        alexaDirectiveHeader = new AlexaDirectiveHeader()
                        {
                            DirectiveNamespace = "Alexa",
                            DirectiveName = "Response",
                            PayloadVersion = "3",
                            MessageId = Guid.NewGuid().ToString(),
                            CorrelationToken = requestValues.AlexaDirectiveHeader?.CorrelationToken
                        };
                        break;
                    }
            }

            // The endpoint from the request is echoed in both branches, so the reply names the
            // same endpoint the request did.
            SmartHomeRequestEndpoint smartHomeRequestEndpoint = requestValues.SmartHomeRequestEndpoint;

            // Error replies leave Context unset. type comes from ToResponseString using the
            // request's payload version. message falls back to a fixed German text when
            // additionalErrorMessage is null. None of the public error methods here pass
            // additionalErrorMessage, so all of them send that fallback.
            if (isV3Error)
            {
                AlexaDefaultConnectedHomeResult result = new AlexaDefaultConnectedHomeResult()
                {
                    ResultEvent = new AlexaDefaultConnectedHomeResultEvent(alexaDirectiveHeader, smartHomeRequestEndpoint, new
                    {
                        type = v2NameOrV3Error.ToResponseString(requestValues.PayloadVersion),
                        message = additionalErrorMessage ?? "Es ist ein Fehler aufgetreten."
                    }),
                };
                return result;
            }
            else
            {
                // Successful replies carry the properties in Context and an empty anonymous object
                // as payload, which serializes as {}.
                AlexaDefaultConnectedHomeResult result = new AlexaDefaultConnectedHomeResult()
                {
                    Context = new AlexaDefaultConnectedHomeResultContext(alexaResponseReportProperties),
                    ResultEvent = new AlexaDefaultConnectedHomeResultEvent(alexaDirectiveHeader, smartHomeRequestEndpoint, new { })
                };
                return result;
            }
        }

        /// <summary>
        /// Inner event of a V3 envelope. Header and payload are typed as object, so any header
        /// model or anonymous payload can be placed in them and written under the lowercase keys.
        /// </summary>
        public class AlexaResponseEvent
        {
            [JsonProperty("header")]
            public object Header { get; set; }

            [JsonProperty("payload")]
            public object Payload { get; set; }
        }
        
        /// <summary>
        /// V3 envelope, which serializes as {"event":{"header":...,"payload":...}}. Event has a
        /// private setter and is set once in the constructor.
        /// </summary>
        public class AlexaResponseHeaderPayloadV3
        {
            [JsonProperty("event")]
            public AlexaResponseEvent Event { get; private set; }

            public AlexaResponseHeaderPayloadV3(object header, object payload)
            {
                Event = new AlexaResponseEvent()
                {
                    Header = header,
                    Payload = payload,
                };
            }
        }

        /// <summary>
        /// V2 envelope, in which header and payload sit at the top level with no event wrapper.
        /// </summary>
        public class AlexaResponseHeaderPayloadV2
        {
            [JsonProperty("header")]
            public object Header { get; private set; }
            [JsonProperty("payload")]
            public object Payload { get; private set; }

            public AlexaResponseHeaderPayloadV2(object header, object payload)
            {
                Header = header;
                Payload = payload;
            }
        }
        #endregion --- Helpers ---

        #region --- Public Functions ---
        
        /// <summary>
        /// State report for a query. The given properties become the context of a StateReport
        /// directive.
        /// </summary>
        public static string QueryStateConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.QueryStateConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// This method and the confirmation methods up to TurnOffConfirmation differ only in the
        /// result name. Each lands in the default branch of the shared builder and always yields a
        /// V3 Response, whatever payload version the request carries.
        /// </summary>
        public static string ChangeChannelConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.ChangeChannelConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string TurnOnConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.TurnOnConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string SetModeConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.SetModeConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string SetThermostateModeConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.SetThermostateModeConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string SetTurnOnToggleConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.SetTurnOnToggleConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string SetTurnOffToggleConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.SetTurnOffToggleConfirmation, requestValues, reportProperties).Serialize();
        }

        public static string TurnOffConfirmation(IEnumerable<ReportProperty> reportProperties, AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.TurnOffConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// When the version is "3", returns the shared V3 Response. Otherwise it builds a V2
        /// payload by hand that carries the old and new target temperatures.
        /// </summary>
        public static string IncrementTargetTemperatureConfirmation(decimal v2OldValue, string v2NewValue, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties)
        {
            if (requestValues.PayloadVersion == "3")
                return DefaultConnectedHomeControlResult(AlexaResultName.IncrementTargetTemperatureConfirmation, requestValues, reportProperties).Serialize();

            // Reached only when the version is not "3", so the guard in the header helper cannot
            // fire here.
            AlexaResultHeader alexaControlResultHeader = DefaultConnectedHomeControlResultHeader(AlexaResultName.IncrementTargetTemperatureConfirmation, requestValues);
            // v2NewValue is parsed with the en-GB culture, so '.' is the decimal separator
            // whatever the server culture is. A non-numeric string makes decimal.Parse throw
            // FormatException. decimal.Round rounds midpoints to even, so "21.55" becomes 21.6 and
            // "21.45" becomes 21.4.
            decimal newTemperature = decimal.Round(decimal.Parse(v2NewValue, new CultureInfo("en-GB")), 1);
            decimal oldTemperature = decimal.Round(v2OldValue, 1);
            // Mode is always reported as AUTO in both the previous and the new setting, so only
            // the two temperatures vary. Example: an old value of 20.04 and a new value of "20.5"
            // give previousSetting.targetSetting.value 20.0 and targetSetting.value 20.5.
            var result = new
            {
                header = alexaControlResultHeader,
                payload = new
                {
                    previousSetting = new
                    {
                        mode = new
                        {
                            value = "AUTO",
                        },
                        targetSetting = new
                        {
                            value = oldTemperature,
                        }
                    },
                    targetSetting = new
                    {
                        value = newTemperature,
                    },
                    mode = new
                    {
                        value = "AUTO",
                    }
                }
            };
            // Serialized with default settings, so the JSON keys appear in the anonymous type's
            // declaration order.
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Builds the same V2 payload shape and rounding as IncrementTargetTemperatureConfirmation.
        /// On the V2 path, only the header's result name differs.
        /// </summary>
        public static string DecrementTargetTemperatureConfirmation(decimal v2OldValue, string v2NewValue, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties)
        {
            if (requestValues.PayloadVersion == "3")
                return DefaultConnectedHomeControlResult(AlexaResultName.IncrementTargetTemperatureConfirmation, requestValues, reportProperties).Serialize();

            AlexaResultHeader alexaControlResultHeader = DefaultConnectedHomeControlResultHeader(AlexaResultName.DecrementTargetTemperatureConfirmation, requestValues);
            // Same parse and rounding as above: the string is parsed with en-GB, and both values
            // are rounded half-to-even to one decimal.
            decimal newTemperature = decimal.Round(decimal.Parse(v2NewValue, new CultureInfo("en-GB")), 1);
            decimal oldTemperature = decimal.Round(v2OldValue, 1);
            var result = new
            {
                header = alexaControlResultHeader,
                payload = new
                {
                    previousSetting = new
                    {
                        mode = new
                        {
                            value = "AUTO",
                        },
                        targetSetting = new
                        {
                            value = oldTemperature,
                        }
                    },
                    targetSetting = new
                    {
                        value = newTemperature,
                    },
                    mode = new
                    {
                        value = "AUTO",
                    }
                }
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Listing reply in which the list sits under the key programs, next to a discovery header
        /// with version "2". The anonymous member takes its name from the variable, so renaming the
        /// parameter changes the JSON key.
        /// </summary>
        public static string GetHomematicProgramsConfirmation(List<HomematicProgram> programs)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                programs
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern as the programs listing, with the list under the key rooms.
        /// </summary>
        public static string GetHomematicRoomsConfirmation(List<Room> rooms)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                rooms
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the virtual room group entries under the key channels.
        /// </summary>
        public static string GetHomematicVirtualRoomGroupChannelsConfirmation(List<VirtualRoomGroupDeviceEntry> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the query channels under the key channels.
        /// </summary>
        public static string GetHomematicQueryChannelsConfirmation(List<HomematicQueryChannel> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the entertainment TV channels under the key channels.
        /// </summary>
        public static string GetEntertainmentDeviceChannelsConfirmation(List<EntertainmentDeviceTvChannel> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetEntertainmentDeviceChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the devices under the key devices. Unlike
        /// DeviceDiscoveryConfirmation, the list is serialized as is, not through the discovery
        /// payload conversion.
        /// </summary>
        public static string GetHomematiSmarthomeDevicesConfirmation(List<AlexaSmartHomeDevice> devices)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                devices
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the raw channel list under the key channels.
        /// </summary>
        public static string GetHomematicChannelsConfirmation(List<Channel> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannels, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, with the system variables under the key variables.
        /// </summary>
        public static string GetHomematicVariablesConfirmation(List<Systemvariable> variables)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicVariables, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                variables
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, listing the channels that were ignored because of a rule.
        /// </summary>
        public static string GetHomematicChannelsIgnoredByRuleConfirmation(List<IgnoredDeviceChannel> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannelsIgnoredByRule, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same pattern, listing the channels that were ignored as not supported.
        /// </summary>
        public static string GetHomematicChannelsIgnoredNotSupportedConfirmation(List<IgnoredDeviceChannel> channels)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.GetHomematicChannelsIgnoredNotSupported, "2");
            var result = new
            {
                header = alexaDeviceDiscoveryResultHeader,
                channels
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Chooses the envelope by the version string. Exactly "3" gives the event-wrapped V3 form,
        /// and anything else, including null, gives the flat V2 form.
        /// </summary>
        public static object AlexaResponse_HeaderPayload(object header, object payload, string payloadVersion)
        {
            if (payloadVersion == "3")
                return new AlexaResponseHeaderPayloadV3(header, payload);
            else
                return new AlexaResponseHeaderPayloadV2(header, payload);
        }

        /// <summary>
        /// Discovery reply in which model.ApiVersion drives both the header version and the
        /// envelope shape. The device list becomes the payload through
        /// SerializeAsDeviceDiscoveryPayload, which receives the model and the logger.
        /// </summary>
        public static string DeviceDiscoveryConfirmation(List<AlexaSmartHomeDevice> devices, DeviceDiscoveryRequestModel model, ILogger logger)
        {
            AlexaResultHeader alexaDeviceDiscoveryResultHeader = DefaultConnectedHomeDeviceDiscoveryResultHeader(AlexaResultName.DiscoverAppliances, model.ApiVersion);
            var response = AlexaResponse_HeaderPayload(alexaDeviceDiscoveryResultHeader, devices.SerializeAsDeviceDiscoveryPayload(model, logger), model.ApiVersion);
            // NullValueHandling.Ignore leaves out properties whose value is null instead of
            // writing them as null.
            return JsonConvert.SerializeObject(response, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Writes a trace entry with the request, the device action and the previous value, each
        /// rendered as indented JSON. It then returns the shared V3 Response for the percentage
        /// change. The three serializations are argument expressions, so they run before LogTrace
        /// is called, whatever the log level.
        /// </summary>
        public static string SetPercentageConfirmation(ILogger logger, ICcuGateway gateway, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("SetPercentageConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.SetPercentageConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Same trace-then-respond pattern as SetPercentageConfirmation, but with the range result
        /// name.
        /// </summary>
        public static string SetRangeConfirmation(ILogger logger, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("SetRangeConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.SetRangeConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Same trace-then-respond pattern, but with the increment-percentage result name.
        /// </summary>
        public static string IncrementPercentageConfirmation(ILogger logger, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("IncrementPercentageConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.IncrementPercentageConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Same trace-then-respond pattern, but with the increment-range result name.
        /// </summary>
        public static string IncrementRangeConfirmation(ILogger logger, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("IncrementRangeConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.IncrementRangeConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Same trace-then-respond pattern, but with the decrement-percentage result name.
        /// </summary>
        public static string DecrementPercentageConfirmation(ILogger logger, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("DecrementPercentageConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.DecrementPercentageConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Same trace-then-respond pattern, but with the decrement-range result name.
        /// </summary>
        public static string DecrementRangeConfirmation(ILogger logger, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties, DeviceAction deviceAction, DeviceActionOldValue oldValueResult)
        {
            logger.LogTrace("DecrementRangeConfirmation:{Newline1}RequestValues: {RequestValues}{Newline2}DeviceAction: {DeviceAction}{Newline3}OldValueResult: {OldValue}", Environment.NewLine, JsonConvert.SerializeObject(requestValues, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(deviceAction, Formatting.Indented), Environment.NewLine, JsonConvert.SerializeObject(oldValueResult, Formatting.Indented));
            return DefaultConnectedHomeControlResult(AlexaResultName.DecrementRangeConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Splits on version "3" just like the increment reply. Its V2 payload declares
        /// targetSetting and mode before previousSetting, and Newtonsoft writes keys in declaration
        /// order, so only the key order differs from the increment and decrement replies.
        /// </summary>
        public static string SetTargetTemperatureConfirmation(decimal v2OldValue, string v2NewValue, AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties)
        {
            if (requestValues.PayloadVersion == "3")
                return DefaultConnectedHomeControlResult(AlexaResultName.SetTargetTemperatureConfirmation, requestValues, reportProperties).Serialize();

            AlexaResultHeader alexaControlResultHeader = DefaultConnectedHomeControlResultHeader(AlexaResultName.SetTargetTemperatureConfirmation, requestValues);
            // Same parse and rounding: en-GB separators, then half-to-even rounding to one
            // decimal.
            decimal newTemperature = decimal.Round(decimal.Parse(v2NewValue, new CultureInfo("en-GB")), 1);
            decimal oldTemperature = decimal.Round(v2OldValue, 1);
            var result = new
            {
                header = alexaControlResultHeader,
                payload = new
                {
                    targetSetting = new
                    {
                        value = newTemperature,
                    },
                    mode = new
                    {
                        value = "AUTO",
                    },
                    previousSetting = new
                    {
                        targetSetting = new
                        {
                            value = oldTemperature,
                        },
                        mode = new
                        {
                            value = "AUTO",
                        },
                    }
                }
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Always a V3 Response for a color temperature change, whatever payload version the
        /// request carries.
        /// </summary>
        public static string SetColorTemperatureConfirmation(AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.SetColorTemperatureConfirmation, requestValues, reportProperties).Serialize();
        }

        /// <summary>
        /// Folds the brightness value into the color before reporting it. Both properties are found
        /// with First, which throws InvalidOperationException if either one is absent. The color
        /// value must be an HsbColor for the cast to succeed.
        /// </summary>
        public static string SetColorConfirmation(AlexaRequestValues requestValues, IEnumerable<ReportProperty> reportProperties)
        {
            // Materialized once so that the two First calls and the later Where read the same list
            // instead of re-enumerating the caller's sequence.
            List<ReportProperty> properties = reportProperties.ToList();
            ReportProperty colorProperty = properties.First(rp => rp.AlexaInterface == DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaSmartHomeInterface.ColorController);
            ReportProperty brightnessProperty = properties.First(rp => rp.AlexaInterface == DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaSmartHomeInterface.BrightnessController);

            HsbColor hsbColor = (HsbColor)colorProperty.ValueToReport;
            hsbColor.Brightness = Convert.ToDouble(brightnessProperty.ValueToReport) / 100;
            colorProperty.SetPreCalculatesPropertyValue(hsbColor);

            // Only ColorController properties are passed on, so brightness is reported only inside
            // the color value and not as a property of its own.
            IEnumerable<ReportProperty> colorReportProperties = properties.Where(p => p.AlexaInterface == DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.AlexaSmartHomeInterface.ColorController);
            // The en-GB culture is passed to Serialize for this reply only. The other control
            // replies call Serialize without a culture.
            var result = DefaultConnectedHomeControlResult(AlexaResultName.SetColorConfirmation, requestValues, colorReportProperties).Serialize(new CultureInfo("en-GB"));
            return result;
        }

        /// <summary>
        /// For "3", returns a V3 ErrorResponse whose payload holds only type and message, so the
        /// limits are not sent. Otherwise it returns a V2 payload with both limits. Example: limits
        /// of 5.5 and 30.5 give {"minimumValue":5.5,"maximumValue":30.5}.
        /// </summary>
        public static string ValueOutOfRangeError(decimal minValue, decimal maxValue, AlexaRequestValues requestValues)
        {
            if (requestValues.PayloadVersion == "3")
                return DefaultConnectedHomeControlResult(AlexaResultName.ValueOutOfRangeError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();

            AlexaResultHeader alexaControlResultHeader = DefaultConnectedHomeControlResultHeader(AlexaResultName.ValueOutOfRangeError, requestValues);
            var result = new
            {
                header = alexaControlResultHeader,
                payload = new
                {
                    minimumValue = minValue,
                    maximumValue = maxValue,
                }
            };
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// This method and the error methods below pass an empty property list, because error
        /// replies have no context. Each returns a V3 ErrorResponse with the default message,
        /// whatever the request's payload version.
        /// </summary>
        public static string TargetOfflineError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.TargetOfflineError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern as the one above, with the bridge-offline result name.
        /// </summary>
        public static string BridgeOfflineError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.BridgeOfflineError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the no-such-target result name.
        /// </summary>
        public static string NoSuchTargetError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.NoSuchTargetError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the unsupported-target result name.
        /// </summary>
        public static string UnsupportedTargetError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.UnsupportedTargetError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the invalid-access-token result name.
        /// </summary>
        public static string InvalidAccessTokenError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.InvalidAccessTokenError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the unsupported-target-setting result name.
        /// </summary>
        public static string UnsupportedTargetSettingError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.UnsupportedTargetSettingError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the unsupported-operation result name.
        /// </summary>
        public static string UnsupportedOperationError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.UnsupportedOperationError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }

        /// <summary>
        /// Same error pattern, with the driver-internal result name.
        /// </summary>
        public static string DriverInternalError(AlexaRequestValues requestValues)
        {
            return DefaultConnectedHomeControlResult(AlexaResultName.DriverInternalError, requestValues, Enumerable.Empty<ReportProperty>()).Serialize();
        }
        #endregion --- Public Functions ---
    }
}
