/*
 * Answers spoken information requests about home-automation devices, and wraps certificate
 * generation and VPN connectivity checks. GetInformation_CustomInformation parses the request
 * strings into enums and routes by question and scope to
 * GetInformation_CustomInformationDeviceValues, which hands each scope to its own handler. The
 * weather and battery handlers look up matching devices through Gateway, query their datapoint
 * values, stop at the first query error and otherwise build a German reply, with SSML markup for
 * weather. The certificate helpers turn OpenVpnAdminClient results into ExecuteSystemCommandResult
 * values. VpnClientConnectivityTest checks the VPN state first and runs a CCU device discovery
 * only when the client is connected.
 */
namespace GaldaRel.Controllers
{
    using ConnectedDevices.Configuration.Models;
    using Extensions;
    using Homematic.Api;
    using Homematic.Entities;
    using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;
    using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;
    using GaldaRel.Enums;
    using GaldaRel.Models.Controller;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using Models.ClientLog;
    using NetConfig;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GaldaRel.NetConfig;
    using DALDANEX.HConnect.OpenVpnAdmin.ApiClient;

    /// <summary>
    /// Controller for every homematic request
    /// </summary>
    public partial class HomematicController : Base.BaseController
    {
        #region Methods

        /// <summary>
        /// Gets information about turned on or off (turn on forbidded) devices
        /// </summary>
        /// <param name="intentScope">Intent scope. This could be heater, lights, sockets, louvres, windows or doors</param>
        /// <param name="room">The informated room of the object</param>
        /// <param name="roomPrefix">The prefix for the room context("im", "in", "am")</param>
        /// <param name="scope">Current device scope</param>
        /// <param name="sessionId">Alexa session id</param>
        private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_WeatherData(CustomInformationIntentScopeEnum intentScope, string room, string roomPrefix, string scope, string sessionId)
        {
            // Builds the room phrase that is spliced into the answer sentence. For example,
            // roomPrefix "im" and room "Garten" give " im Garten", and an empty room gives "", so
            // the sentence reads "Die Temperatur beträgt zur Zeit ...".
            string roompart = !string.IsNullOrEmpty(room) ? " " + roomPrefix + " " + room : "";

            // These values decide which Gateway.GetHomematicValues overload runs below. The lists
            // stay empty unless the scope is AllWeatherData.
            bool allWeatherData = false;
            var datapointsQueryList = new List<OperationDatapointNameEnum>();
            var datapointsValueList = new List<OperationDatapointNameEnum>();

            OperationDatapointNameEnum datapointName;
            string answerPattern;
            string resultUnit;

            // Picks the datapoint, the spoken unit and the answer pattern for the scope. The {0}
            // placeholder in the pattern is filled later by TryFormat with the SSML value text.
            switch (intentScope)
            {
                case CustomInformationIntentScopeEnum.OutdoorTemperature:
                    resultUnit = "Grad";
                    datapointName = OperationDatapointNameEnum.queryTemperature;
                    answerPattern = "Die Temperatur" + roompart + " beträgt zur Zeit {0}";
                    break;

                // The datapoint is none and the unit is empty because this scope queries a list of
                // datapoints, and each spoken part below adds its own unit.
                case CustomInformationIntentScopeEnum.AllWeatherData:
                    datapointName = OperationDatapointNameEnum.none;
                    resultUnit = string.Empty;
                    answerPattern = "Die Temperatur" + roompart + " beträgt zur Zeit {0}";
                    allWeatherData = true;
                    datapointsQueryList = new List<OperationDatapointNameEnum> 
                    {
                        OperationDatapointNameEnum.queryTemperature, 
                        OperationDatapointNameEnum.queryBrightness, 
                        OperationDatapointNameEnum.queryHumidity,
                        OperationDatapointNameEnum.queryRainingState,
                        OperationDatapointNameEnum.querySunshineDuration,
                        OperationDatapointNameEnum.queryWindDirection,
                        OperationDatapointNameEnum.queryWindSpeed
                    };
                    datapointsValueList = new List<OperationDatapointNameEnum>
                    {
                        OperationDatapointNameEnum.queryTemperature
                    };
                    break;

                // Any other scope gets an "not available yet" reply before any device lookup or
                // query is made.
                default:
                    return GetSpeechInformationResult("Es tut mir leid, aber diese Daten kann ich zur Zeit noch nicht abfragen.", false, false, false, "");
            }

            LogInformation("Action          : Get values Weather devices");
            // Only weather devices that match the scope and, when given, the room are returned,
            // keyed by an int.
            Dictionary<int, AlexaSmartHomeDevice> deviceDictionary = Gateway.GetAlexaWeatherDevices(scope, room);
            // With no devices the session is dropped, and the apology names the room only when one
            // was given.
            if (deviceDictionary.Any() == false)
            {
                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(string.IsNullOrEmpty(room) ?
                    "Es tut mir leid, aber ich habe kein Gerät gefunden, von welchem Wetterdaten abgerufen werden könnten."
                    :
                    $"Es tut mir leid, aber ich habe kein Gerät {roomPrefix} {room} gefunden, von welchem Wetterdaten abgerufen werden könnten.", false, false, false, "");
            }

            // The list overload is used for all weather data, and the single-datapoint overload
            // otherwise.
            List<MasterValuesQueryResult> mvQueryList = allWeatherData ? 
                await Gateway.GetHomematicValues(deviceDictionary, datapointsQueryList, datapointsValueList) 
                : 
                await Gateway.GetHomematicValues(deviceDictionary, datapointName);

            LogInformation("Action          : Parsing values");
            // One failing device aborts the whole answer. The first error string is returned
            // through GetInformationResult instead of a spoken reply, and the session is removed
            // first.
            MasterValuesQueryResult firstError = mvQueryList.FirstOrDefault(mv => mv.ErrorOccured);
            if (firstError != null)
            {
                SessionCache.RemoveSession(sessionId);
                return GetInformationResult(false, firstError.ErrorString);
            }

            // The reply is assembled in order: rain and temperature, then humidity, then wind
            // speed. Each part is added only when some result carries that datapoint, and when
            // several devices report it the first one in the list is used.
            if (intentScope == CustomInformationIntentScopeEnum.AllWeatherData)
            {
                string responseString = string.Empty;

                string homematicRainingState;
                string valueString;
                string additionalTalk;

                bool isRainingOutside = false;

                var firstRainingResult =
                    mvQueryList.FirstOrDefault(mv => mv.RequestedDatapointValues.ContainsKey(OperationDatapointNameEnum.queryRainingState));

                if (firstRainingResult != null)
                {
                    homematicRainingState = firstRainingResult.RequestedDatapointValues[OperationDatapointNameEnum.queryRainingState];
                    // true.ToString() is "True", so "true" or "TRUE" also count as raining. Any
                    // other value, or no result with the datapoint, leaves isRainingOutside false.
                    isRainingOutside = homematicRainingState.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase);
                }

                var firstTemperatureResult =
                    mvQueryList.FirstOrDefault(mv => mv.RequestedDatapointValues.ContainsKey(OperationDatapointNameEnum.queryTemperature));

                // The rain phrase is only spoken as a prefix of the temperature sentence, so it
                // depends on a temperature value being present.
                if (firstTemperatureResult != null)
                {
                    string talkRaining = isRainingOutside ? "Es regnet. " : string.Empty;
                    homematicRainingState = firstTemperatureResult.RequestedDatapointValues[OperationDatapointNameEnum.queryTemperature];

                    valueString = homematicRainingState.HomematicDecimalValueStringToSpeakingString();
                    string minusValueString = string.Empty;
                    // The minus sign is split off so that the unit tag holds only the magnitude.
                    // For example, a converted value "-3" becomes " Minus " plus "3", which
                    // renders as "...zur Zeit  Minus  <say-as interpret-as="unit">3Grad</say-as>".
                    if (valueString.StartsWith("-", StringComparison.OrdinalIgnoreCase))
                    {
                        minusValueString = " Minus ";
                        valueString = valueString.Substring(1);
                    }

                    additionalTalk = $" {minusValueString} <say-as interpret-as=\"unit\">{valueString}Grad</say-as>";

                    // Starts the SSML document and fills the {0} slot of the pattern with the
                    // temperature text.
                    responseString = "<speak>" + talkRaining + answerPattern.TryFormat(additionalTalk);
                }

                var firstHumidityResult =
                    mvQueryList.FirstOrDefault(mv => mv.RequestedDatapointValues.ContainsKey(OperationDatapointNameEnum.queryHumidity));

                if (firstHumidityResult != null)
                {
                    // The humidity text is appended after a space, so it follows the temperature
                    // sentence as "bei einer Luftfeuchtigkeit von ...%".
                    homematicRainingState = firstHumidityResult.RequestedDatapointValues[OperationDatapointNameEnum.queryHumidity];

                    valueString = homematicRainingState.HomematicDecimalValueStringToSpeakingString();
                    additionalTalk = "bei einer Luftfeuchtigkeit von <say-as interpret-as=\"unit\">" + valueString + "%</say-as>";

                    responseString = responseString + " " + additionalTalk;
                }

                var firstWindspeedResult =
                    mvQueryList.FirstOrDefault(mv => mv.RequestedDatapointValues.ContainsKey(OperationDatapointNameEnum.queryWindSpeed));

                if (firstWindspeedResult != null)
                {
                    homematicRainingState = firstWindspeedResult.RequestedDatapointValues[OperationDatapointNameEnum.queryWindSpeed];

                    valueString = homematicRainingState.HomematicDecimalValueStringToSpeakingString();
                    // Any converted value that begins with "0" is reported as no wind. That
                    // includes "0" and also values below one, such as "0,5", while "12" is spoken
                    // as 12 km/h.
                    if (string.IsNullOrEmpty(valueString) || valueString.StartsWith("0"))
                    {
                        additionalTalk = ". Es ist kein Wind feststellbar";
                    }
                    else
                    {
                        additionalTalk = ". Die Windgeschwindigkeit beträgt <say-as interpret-as=\"unit\">" + valueString + "km/h</say-as>";
                    }

                    responseString = responseString + " " + additionalTalk;
                }

                // Closes the sentence with a period and ends the speak element.
                responseString = responseString + ".</speak>";

                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(responseString, true, false, false, "");
            }
            else
            {
                // The single-datapoint path reads only the first result. If the list is empty, the
                // null-conditional gives "" as the value.
                MasterValuesQueryResult firstValidResult = mvQueryList.FirstOrDefault();
                string homematicValueString = firstValidResult?.RequestedDatapointValues[datapointName] ?? "";

                string valueString = homematicValueString.HomematicDecimalValueStringToSpeakingString();
                string minusValueString = string.Empty;
                if (valueString.StartsWith("-", StringComparison.OrdinalIgnoreCase))
                {
                    minusValueString = " Minus ";
                    valueString = valueString.Substring(1);
                }
                
                // The unit is placed straight after the number inside the say-as tag. For example,
                // "12" with the unit "Grad" renders as "12Grad".
                string additionalTalk = $" {minusValueString} <say-as interpret-as=\"unit\">{valueString}{resultUnit}</say-as>";

                string tempResult1 = "<speak>" + answerPattern.TryFormat(additionalTalk) + "</speak>";

                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(tempResult1, true, false, false, "");
            }
        }

        /// <summary>
        /// Gets information about a devices battery states.
        /// </summary>
        /// <param name="room">The informated room of the object</param>
        /// <param name="roomPrefix">The prefix for the room context ("im", "in", "am")</param>
        /// <param name="scope">Current device scope</param>
        /// <param name="sessionId">Alexa session id</param>
        private async Task<IActionResult> GetInformation_CustomInformation_BatteryState(string room, string roomPrefix, string scope, string sessionId)
        {
            // Battery state is read from the low-battery datapoint of each battery-powered device
            // that matches the scope and the room.
            OperationDatapointNameEnum operationDatapointName = OperationDatapointNameEnum.queryLowbat;
            LogInformation($"Action          : Get values Battery state of devices");
            Dictionary<int, AlexaSmartHomeDevice> deviceDictionary = Gateway.GetAlexaBatteryDevices(scope, room);
            if (deviceDictionary.Any() == false)
            {
                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(string.IsNullOrEmpty(room) ? 
                        $"Es tut mir leid, aber ich habe kein batterie betriebenes Gerät gefunden." 
                        : 
                        $"Es tut mir leid, aber ich habe kein batterie betriebenes Gerät {roomPrefix} {room} gefunden.", false, false, false, "");
            }

            List<MasterValuesQueryResult> mvQueryList = await Gateway.GetHomematicValues(deviceDictionary, operationDatapointName);

            LogInformation("Action          : Parsing values");
            // As in the weather path, the first failing device aborts the answer with its error
            // string after the session is removed.
            MasterValuesQueryResult firstError = mvQueryList.FirstOrDefault(mv => mv.ErrorOccured);
            if (firstError != null)
            {
                SessionCache.RemoveSession(sessionId);
                return GetInformationResult(false, firstError.ErrorString);
            }

            var lowBatOutput = new List<string>();
            // Collects the names of devices whose low-battery value is "True" in any casing. The
            // name comes from the device of the first operatable channel, and devices without
            // channels or without a name are skipped.
            foreach (var item in mvQueryList)
            {
                if (item.RequestedDatapointValues.ContainsKey(OperationDatapointNameEnum.queryLowbat))
                {
                    string queryResult = item.RequestedDatapointValues[OperationDatapointNameEnum.queryLowbat];
                    if (queryResult.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        string deviceName = item.AlexaSmartHomeDevice.OperatableChannels.FirstOrDefault()?.Device.Name;
                        if (deviceName != null)
                        {
                            lowBatOutput.Add(deviceName);
                        }
                    }
                }
            }

            SessionCache.RemoveSession(sessionId);
            // An empty list gives the OK message. Otherwise the collected device names are joined
            // with "," after the introductory sentence.
            return GetSpeechInformationResult(lowBatOutput.Any() == false ? 
                "Der Status ist OK. Alle Batterien besitzen einen ausreichenden Ladezustand."
                :
                "In den folgenden Geräten sind die Batterien nicht ausreichend geladen und sollten bald ausgetauscht werden: " + 
                lowBatOutput.AggregateWithSeperator(",")
                ,false, false, false, "");

        }

        /// <summary>
        /// Gets information about a devices function (e.g. heater/light/sockets) with a turned on or off (turn on forbidded) state.
        /// </summary>
        /// <param name="intentQuestion">Intent question</param>
        /// <param name="intentScope">Intent scope. This could be heater, lights, sockets, louvres, windows or doors</param>
        /// <param name="askedWhich">Is true, when amazon bot asks for "Which"</param>
        /// <param name="askedWhichNot">Is true, when amazon bot asks for "Which Not"</param>
        /// <param name="room">The informated room of the object</param>
        /// <param name="roomPrefix">The prefix for the room context("im", "in", "am")</param>
        /// <param name="scope">Current device scope</param>
        /// <param name="sessionId">Alexa session id</param>
        /// <param name="responseIntent">The user response for an intent where a other function is demanding. This could be "intent, "yes" or "no".</param>
        /// <param name="responseSession">The old sessionid of the cached session. Will be used when responseintent is <c>yes</c> || <c>no</c></param>
        /// <param name="simulateOnly">If true, no command will be send to any ccu</param>
        /// <param name="requestValues">The speak variations from Amazons Echo</param>
        private async Task<IActionResult> GetInformation_CustomInformationDeviceValues(
            CustomInformationIntentQuestionEnum intentQuestion,
            CustomInformationIntentScopeEnum intentScope,
            bool askedWhich,
            bool askedWhichNot,
            string room,
            string roomPrefix,
            string scope,
            string sessionId,
            ResponseIntentEnum responseIntent,
            string responseSession,
            bool simulateOnly,
            AlexaRequestValues requestValues
        )
        {
            // Dispatches on scope only. The question and the follow-up data (responseIntent,
            // responseSession, simulateOnly, requestValues) are passed through to the device
            // handlers that take them.
            switch (intentScope)
            {
                case CustomInformationIntentScopeEnum.BatteryState:
                    return await GetInformation_CustomInformation_BatteryState(room, roomPrefix, scope, sessionId);

                case CustomInformationIntentScopeEnum.Heater:
                    //INFO: Answers like: [Is the heater in the room] / [turned off/turned on]
                    return await GetInformation_CustomInformationTurnedOnOff_Heater(intentQuestion,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, responseSession, simulateOnly, requestValues);

                case CustomInformationIntentScopeEnum.Lights:
                    //INFO: Answers like: [Is the light in the room] / [turned off/turned on]
                    return await GetInformation_CustomInformationTurnedOnOff_Lights(intentQuestion,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, responseSession, simulateOnly, requestValues);

                case CustomInformationIntentScopeEnum.Louvres:
                    //INFO: Answers like: [Is the louvre in the room] / [turned off/turned on]
                    return await GetInformation_CustomInformationTurnedOnOff_Louvres(intentQuestion,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, responseSession, simulateOnly, requestValues);

                case CustomInformationIntentScopeEnum.Sockets:
                    //INFO: Answers like: [Is the socket in the room] / [turned off/turned on]
                    return await GetInformation_CustomInformationTurnedOnOff_Sockets(intentQuestion,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, responseSession, simulateOnly, requestValues);

                // Windows and doors share one handler, and intentScope is passed along so that
                // handler receives which of the two was asked about.
                case CustomInformationIntentScopeEnum.Windows:
                case CustomInformationIntentScopeEnum.Doors:
                    //INFO: Answers like: [Is the door or window in the room] / [turned off/turned on]
                    return await GetInformation_CustomInformationTurnedOnOff_OpenClose(intentQuestion, intentScope,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, responseSession, simulateOnly, requestValues);

                // Both weather scopes go to the same handler, which separates the
                // single-temperature case from the full weather report.
                case CustomInformationIntentScopeEnum.OutdoorTemperature:
                case CustomInformationIntentScopeEnum.AllWeatherData:
                    return await GetInformation_CustomInformationTurnedOnOff_WeatherData(intentScope, room, roomPrefix, scope, sessionId);

                // The fire sensor handler takes only session data and no room or scope.
                case CustomInformationIntentScopeEnum.FireSensor:
                    return await GetInformation_CustomInformationHasAlarm_Firesensor(sessionId, responseIntent, responseSession);

                // Unmatched scopes get a reply that lists the device types the user can ask about.
                default:
                    LogWarning("Result          : Unknown device type");
                    return GetSpeechInformationResult("Es tut mir leid, aber dieser Gerätetyp ist mir nicht bekannt. " +
                        "Du kannst nach den folgenden Gerätetypen fragen: Heizungen, Lichter oder Beleuchtungen, Steckdosen, Schaltsteckdosen oder Stecker, Fenster, Türen, Jalousien, Rolladen oder Rollos. ", false, false, false, "");
            }
        }

        /// <summary>
        /// Reports something back about the question
        /// </summary>
        /// <param name="model">The given parameters</param>
        /// <param name="requestValues">The speak variations from Amazons Echo</param>
        private async Task<IActionResult> GetInformation_CustomInformation(GetInformationRequestModeModel model, AlexaRequestValues requestValues)
        {
            // Parsing ignores case, so "isturnedon" maps to IsTurnedOn. A null, empty or unknown
            // string falls back to Unknown instead of throwing. Enum.TryParse also accepts numeric
            // strings.
            if (Enum.TryParse(model.InformationIntentQuestion, true, out CustomInformationIntentQuestionEnum intentQuestion) == false)
            {
                intentQuestion = CustomInformationIntentQuestionEnum.Unknown;
            }

            if (Enum.TryParse(model.InformationIntentScope, true, out CustomInformationIntentScopeEnum intentScope) == false)
            {
                intentScope = CustomInformationIntentScopeEnum.Unknown;
            }

            // An unparsable response intent becomes InvalidIntent, and the handlers receive that
            // value.
            if (Enum.TryParse(model.ResponseIntent, true, out ResponseIntentEnum responseIntent) == false)
            {
                responseIntent = ResponseIntentEnum.InvalidIntent;
            }

            // A missing or unknown slot type becomes None, which the Custom branch below rejects.
            if (Enum.TryParse(model.CustomSlotValueType, true, out CustomSlotValueTypeEnum customSlotValueType) == false)
            {
                customSlotValueType = CustomSlotValueTypeEnum.None;
            }

            string scope = model.Scope;
            string sessionId = model.Session;
            string responseSessionId = model.ResponseSession;
            bool askedWhich = model.AskedWhich;
            bool askedWhichNot = model.AskedWhichNot;
            string room = model.Room;
            string roomPrefix = model.RoomPrefix;
            string customSlotValue = model.CustomSlotValue;
            string additionalUtteranceParameter = model.AdditionalUtteranceParameter;
            bool simulateOnly = model.SimulateOnly;

            // Logs the parsed enum values, not the raw strings, so a failed parse shows as
            // Unknown, InvalidIntent or None.
            LogInformation("Information Mode: " + model.InformationRequest);
            LogInformation($"IntentQuestion  : {intentQuestion}");
            LogInformation($"IntentScope     : {intentScope}");
            LogInformation("Room            : " + room);
            LogInformation("RoomPrefix      : " + roomPrefix);
            LogInformation($"AskedWhich      : {askedWhich}");
            LogInformation($"AskedWhichNot   : {askedWhichNot}");
            LogInformation($"ResponseIntent  : {responseIntent}");
            LogInformation("Scope           : " + scope);
            LogInformation("SessionId       : " + sessionId);
            LogInformation("ResponseSession : " + responseSessionId);
            LogInformation("CustomSlotValue : " + customSlotValue);
            LogInformation($"SimulateOnly    : {simulateOnly}");

            // IsTurnedOn and IsTurnedOff go to the device dispatcher for any scope. GetValue
            // reaches it only for the weather, battery and fire sensor scopes listed below.
            switch (intentQuestion)
            {
                case CustomInformationIntentQuestionEnum.IsTurnedOff:
                case CustomInformationIntentQuestionEnum.IsTurnedOn:
                    return await GetInformation_CustomInformationDeviceValues(intentQuestion, intentScope,
                        askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, model.ResponseSession, simulateOnly, requestValues);

                case CustomInformationIntentQuestionEnum.GetValue:
                    switch (intentScope)
                    {
                        case CustomInformationIntentScopeEnum.Custom:
                            // Custom values are supported only as system variables. The slot value
                            // "HMSYSVAR:SystemState", compared without case, asks for the system
                            // state.
                            if (customSlotValueType == CustomSlotValueTypeEnum.Systemvariable)
                            {
                                if (customSlotValue.Equals("HMSYSVAR:SystemState", StringComparison.OrdinalIgnoreCase))
                                {
                                    return await GetInformation_HomematicSystemState();
                                }
                                else
                                {
                                    // Any other system-variable slot value is read as an integer
                                    // id. A non-numeric value makes Convert.ToInt32 throw a
                                    // FormatException.
                                    return await GetInformation_SystemvariableContent(Convert.ToInt32(customSlotValue), additionalUtteranceParameter);
                                }
                            }
                            else
                            {
                                return GetSpeechInformationResult("Es tut mir leid, aber die Befehl ist wird nicht unterstützt.", false, false, false, "");
                            }

                        case CustomInformationIntentScopeEnum.OutdoorTemperature:
                        case CustomInformationIntentScopeEnum.AllWeatherData:
                        case CustomInformationIntentScopeEnum.BatteryState:
                        case CustomInformationIntentScopeEnum.FireSensor:
                            return await GetInformation_CustomInformationDeviceValues(intentQuestion, intentScope,
                                askedWhich, askedWhichNot, room, roomPrefix, scope, sessionId, responseIntent, model.ResponseSession, simulateOnly, requestValues);

                        // Room temperature is recognised but answers with a "not usable yet"
                        // message.
                        case CustomInformationIntentScopeEnum.RoomTemperature:
                            LogWarning("Result          : Not yet implemented");
                            return GetSpeechInformationResult("Diese Funktion kann noch nicht genutzt werden.", false, false, false, "");

                        default:
                            LogWarning("Result          : Failed. Unknown GetValue function");
                            return GetSpeechInformationResult("Es tut mir leid, aber diese Funktion ist mir nicht bekannt.", false, false, false, "");
                    }

                // Unknown and any other question value produce the same reply and the same log
                // line.
                case CustomInformationIntentQuestionEnum.Unknown:
                    LogWarning("Result          : Failed. Unknown IntentQuestion");
                    return GetSpeechInformationResult("Es tut mir leid, aber diese Funktion ist mir nicht bekannt.", false, false, false, "");

                default:
                    LogWarning("Result          : Failed. Unknown IntentQuestion");
                    return GetSpeechInformationResult("Es tut mir leid, aber diese Funktion ist mir nicht bekannt.", false, false, false, "");
            }
        }

        /// <summary>
        /// Encrypts and returns a resultmodel
        /// </summary>
        /// <param name="resultModel">the model to encrypt</param>
        /// <returns>An <see cref="ActionResult"/></returns>
        private ContentResult EncryptedContent(object resultModel)
        {
            // EncryptModelResult runs before the model is serialized to compact JSON
            // (Formatting.None). The JSON is returned as a ContentResult without setting a content
            // type.
            EncryptModelResult();

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.None,
            };

            string result = JsonConvert.SerializeObject(resultModel, jsonSerializerSettings);
            return new ContentResult() { Content = result };
        }

        /// <summary>
        /// Generates an client certificate.
        /// </summary>
        private async Task<ExecuteSystemCommandResult<bool>> GenerateClientCertificateAsync(string username, string emailAddress,
            string city, string province, string country, string organization, string organizationalUnit)
        {
            // Success counts only when Success is exactly true. A null result or a false Success
            // falls through to the failure branch.
            GenerateClientCertificateResult generateResult =
                await this.OpenVpnAdminClient.GenerateClientCertificateAsync(username, emailAddress, city, province, country, organization, organizationalUnit);

            if (generateResult?.Success == true)
                return ExecuteSystemCommandResult<bool>.AsSuccess(true);

            // Failure uses code 5. The error text is the first non-null of ErrorOutput,
            // ErrorMessage and ExceptionMessage, and a null result gives empty strings everywhere.
            return ExecuteSystemCommandResult<bool>.AsFailure(
                5,
                generateResult?.StandardOutput ?? "", generateResult?.ErrorOutput ?? generateResult?.ErrorMessage ?? generateResult?.ExceptionMessage ?? "", generateResult?.Failure ?? "");
        }

        /// <summary>
        /// Generates an client certificate for the OpenVpnConnect app.
        /// </summary>
        private async Task<ExecuteSystemCommandResult<bool>> GenerateOpenVpnConnectCertificateAsync(string username, string emailAddress,
          string city, string province, string country, string organization, string organizationalUnit)
        {
            // Same mapping as GenerateClientCertificateAsync, but it calls the OpenVpnConnect
            // variant of the admin client.
            GenerateClientCertificateResult generateResult =
                await this.OpenVpnAdminClient.GenerateOpenVpnConnectCertificateAsync(username, emailAddress, city, province, country, organization, organizationalUnit);

            if (generateResult?.Success == true)
                return ExecuteSystemCommandResult<bool>.AsSuccess(true);

            return ExecuteSystemCommandResult<bool>.AsFailure(
                5,
                generateResult?.StandardOutput ?? "", generateResult?.ErrorOutput ?? generateResult?.ErrorMessage ?? generateResult?.ExceptionMessage ?? "", generateResult?.Failure ?? "");
        }

        /// <summary>
        /// Test SmarthomeProxy connectivity.
        /// </summary>
        /// <returns><see cref="ClientStateModel"/> </returns>
        private async Task<ClientStateModel> VpnClientConnectivityTest(string username)
        {
            this.Logger.LogDebug("Starting vpn connectivity test for user '{User}'", username);

            // The check has two stages. The VPN client state comes first, and the CCU reachability
            // check follows only if the client is connected.
            var connectivityResult = await this.OpenVpnAdminClient.GetClientStateAsync(username);

            // A disconnected client is returned as reported, and no device discovery is attempted.
            if (connectivityResult.Connected == false)
            {
                this.Logger.LogWarning(
                    "VPN of user '{User}' is currently not connected: {Result}",
                    username,
                    JsonConvert.SerializeObject(connectivityResult, Formatting.Indented));

                return connectivityResult;
            }

            this.Logger.LogDebug("Testing CCU connectivity");

            // The discovery log is created under the gateway's configured username, not the
            // username parameter.
            var clientLog =
                ClientLog.CreateClientLogger(this.Gateway.ClientConfiguration.Username,
                    LogEntryCategoryEnum.Debug, LogEntryEventTypeEnum.DeviceDiscovery);

            var discoveryResult = await this.Gateway.DiscoverDevices(clientLog, false, false, false);

            // Only the Success stream state counts as reachable. Any other state is treated as a
            // failed CCU check.
            if (discoveryResult.StreamState == ConnectedDevices.Configuration.Enumerations.DeviceConfigStreamStateEnum.Success)
            {
                this.Logger.LogDebug("CCU connectivity of user '{User}' validated successfully", username);
                return connectivityResult;
            }

            this.Logger.LogWarning("CCU connectivity of user '{User}' failed", username);
            this.Logger.LogWarning("Failures: {Failures}", string.Join(Environment.NewLine, discoveryResult.ErrorMessages));

            // The discovery errors, joined by newlines, are written into Failure on the returned
            // VPN state, while Connected keeps the value from the VPN check.
            connectivityResult.Failure = string.Join(Environment.NewLine, discoveryResult.ErrorMessages);

            return connectivityResult;
        }

        #endregion
    }
}
