/*
 * Part of the Alexa intent logic of HomematicController: it answers room climate questions,
 * finishes yes/no follow-up conversations and answers yes/no questions about whether devices are
 * on or off, producing German speech, often SSML, through GetSpeechInformationResult. Climate
 * answers find channels through Gateway, read their current values by ISE id and format decimal
 * values for speech, and model.Room is overwritten with the room name matched on the device before
 * it is spoken. The follow-up handlers read session data cached under responseSessionId but remove
 * the session stored under sessionId. Methods that return null have produced no answer, so the
 * calling intent code goes on with its own handling.
 */
using GaldaRel.Controllers.Base;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Models.Controller;
using DALDANEX.HConnect.Backend.ApiClient.Interfaces;
using DALDANEX.GaldaRel.ApiClient.Interfaces;
using DALDANEX.Homematic.ApiClient;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Globalization;
using Url = Microsoft.AspNetCore.Http.Extensions.UriHelper;

namespace GaldaRel.Controllers;

public partial class HomematicController : BaseController
{
    #region Alexa Skill / API Endpoint Intent-Logic

    #region Get Information

    /// <summary>
    /// Handles three routes: temperature, humidity or both, when InformationType parses to one of
    /// those climate types; a fallback through query channels when no heater device exists;
    /// otherwise a heater-settings report with current and target temperature and control mode.
    /// Values are parsed with en-GB culture, so gateway strings must use '.' as the decimal
    /// separator, and are spoken with ',' (21.5 becomes "21.50", then "21,50", before
    /// CleanupEndingsForDecimalString).
    /// </summary>
    private async Task<IActionResult> GetInformation_RoomTemperature(GetInformationRequestModeModel model)
    {
        CultureInfo ci = new("en-GB");
        // Parsing ignores case, so "temperature" and "Temperature" both match; any text that names
        // no enum member gets the "did not understand" answer.
        if (!Enum.TryParse(model.InformationType, true, out RoomClimateInformationTypeEnum roomClimateInformationType))
        {
            return GetSpeechInformationResult("Es tut mir leid, aber ich habe die Frage nicht richtig verstanden. Bitte versuche es erneut.",
                                                false, false, false, "");
        }

        // Heater devices are the channels offering getTemperature; they serve as a fallback source
        // when no dedicated query channel exists and drive the branch choice further down.
        var heaterDevices = Gateway.GetOperatableChannels(model.Scope, model.Room, model.RoomPrefix, OperationDatapointNameEnum.getTemperature).ToList();

        bool humidityNotAvailable = false;
        bool temperatureNotAvailable = false;
        bool combinedInformation = false;

        // These start as the query datapoints and are switched to the get datapoints when a heater
        // channel is used instead, so the later ISE id lookup uses the key that the chosen channel
        // really has.
        OperationDatapointNameEnum queryTemperature = OperationDatapointNameEnum.queryTemperature;
        OperationDatapointNameEnum queryHumidity = OperationDatapointNameEnum.queryHumidity;
        string resultRoom = model.Room;
        OperatableChannel oc1 = null;
        OperatableChannel oc2 = null;

        // A dedicated queryTemperature channel is preferred; only if none exists is the first
        // heater with a getTemperature datapoint taken.
        if (roomClimateInformationType == RoomClimateInformationTypeEnum.Temperature ||
            roomClimateInformationType == RoomClimateInformationTypeEnum.TemperatureAndHumidity)
        {
            oc1 = Gateway.GetOperatableChannels(model.Scope, model.Room, model.RoomPrefix, OperationDatapointNameEnum.queryTemperature).FirstOrDefault();
            if (oc1 == null && heaterDevices.Any())
            {
                queryTemperature = OperationDatapointNameEnum.getTemperature;
                oc1 = heaterDevices.FirstOrDefault(hd => hd.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.getTemperature));
            }

            // A missing source ends the request only for a pure temperature question; for the
            // combined question a missing temperature is noted and humidity may still be answered.
            if (oc1 == null && roomClimateInformationType == RoomClimateInformationTypeEnum.Temperature)
            {
                return GetSpeechInformationResult($"Es tut mir leid, aber ich habe im Raum {model.Room} " +
                                                    $"kein Gerät gefunden von welchem die Temperatur ermittelt werden könnte.",
                                                    false, false, false, "");
            }

            temperatureNotAvailable = oc1 == null;

            // Set for every climate type, so the combined block below handles all three climate
            // questions; any other information type leaves it false and falls through to the
            // heater paths.
            combinedInformation = true;
            if (!temperatureNotAvailable)
            {
                // When both channels are found, the humidity branch runs second and its matched
                // room replaces this one.
                resultRoom = FindMatchingRoom(oc1.Rooms, model.Room);
            }
        }

        // Mirrors the temperature branch: queryHumidity first, otherwise a heater with
        // getHumidity.
        if (roomClimateInformationType == RoomClimateInformationTypeEnum.Humidity ||
            roomClimateInformationType == RoomClimateInformationTypeEnum.TemperatureAndHumidity)
        {
            oc2 = Gateway.GetOperatableChannels(model.Scope, model.Room, model.RoomPrefix, OperationDatapointNameEnum.queryHumidity).FirstOrDefault();
            if (oc2 == null && heaterDevices.Any())
            {
                queryHumidity = OperationDatapointNameEnum.getHumidity;
                oc2 = heaterDevices.FirstOrDefault(hd => hd.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.getHumidity));
            }

            if (oc2 == null && roomClimateInformationType == RoomClimateInformationTypeEnum.Humidity)
            {
                return GetSpeechInformationResult($"Es tut mir leid, aber ich habe im Raum {model.Room} " +
                                                    $"kein Gerät gefunden von welchem die Luftfeuchtigkeit ermittelt werden könnte.",
                                                    false, false, false, "");
            }

            humidityNotAvailable = oc2 == null;

            combinedInformation = true;
            if (!humidityNotAvailable)
            {
                resultRoom = FindMatchingRoom(oc2.Rooms, model.Room);
            }
        }

        if (combinedInformation)
        {
            // Only reachable for TemperatureAndHumidity, since the single-value questions returned
            // earlier; the temperature message is chosen then.
            if (temperatureNotAvailable && humidityNotAvailable)
            {
                if (roomClimateInformationType == RoomClimateInformationTypeEnum.Temperature ||
                    roomClimateInformationType == RoomClimateInformationTypeEnum.TemperatureAndHumidity)
                {
                    return GetSpeechInformationResult($"Es tut mir leid, aber ich habe im Raum {model.Room} " +
                                                            $"kein Gerät gefunden von welchem die Temperatur ermittelt werden könnte.",
                                                        false, false, false, "");
                }

                return GetSpeechInformationResult($"Es tut mir leid, aber ich habe im Raum {model.Room} " +
                                                        $"kein Gerät gefunden von welchem die Luftfeuchtigkeit ermittelt werden könnte.",
                                                    false, false, false, "");
            }

            // -1 marks a value that is not queried; otherwise the id comes from the datapoint key
            // chosen above (query or get variant).
            int getTemperatureIseId = oc1 != null
                ? roomClimateInformationType == RoomClimateInformationTypeEnum.Temperature || roomClimateInformationType == RoomClimateInformationTypeEnum.TemperatureAndHumidity
                    ? oc1.OperationDatapointIseIds[queryTemperature]
                    : -1
                : -1;

            int getHumidityIseId = oc2 != null
                ? roomClimateInformationType == RoomClimateInformationTypeEnum.Humidity || roomClimateInformationType == RoomClimateInformationTypeEnum.TemperatureAndHumidity
                    ? oc2.OperationDatapointIseIds[queryHumidity]
                    : -1
                : -1;

            Dictionary<string, string> values;
            // Both ids are fetched in one call when both exist; e.g. ids 1234 and 5678 give a
            // dictionary keyed "1234" and "5678".
            if (getTemperatureIseId != -1)
            {
                values = await Gateway.GetHomematicValues(getTemperatureIseId != -1 && getHumidityIseId != -1
                    ? new[] { getTemperatureIseId, getHumidityIseId }
                    : new[] { getTemperatureIseId });
            }
            else
            {
                values = await Gateway.GetHomematicValues(new[] { getHumidityIseId });
            }

            string speech = "<speak>";
            if (getTemperatureIseId != -1)
            {
                // The matched room replaces the spoken room only on the temperature path; a
                // humidity-only answer keeps model.Room as requested.
                model.Room = resultRoom;
                try
                {
                    // A missing key or an unparsable value throws, and
                    // HandleGetHomematicValuesException produces the answer instead of the partial
                    // speech.
                    decimal temp = decimal.Parse(values[getTemperatureIseId.ToString()], ci);
                    string tempString = temp.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
                    speech += $"Die Temperatur {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">{tempString}Grad</say-as>";
                    if (humidityNotAvailable)
                    {
                        speech += ". Die Luftfeuchtigkeit konnte leider nicht ermittelt werden, da in diesem Raum kein geeignetes Gerät für die Abfrage vorhanden ist";
                    }
                }
                catch (Exception ex) { return HandleGetHomematicValuesException(ex); }
            }

            if (getHumidityIseId != -1)
            {
                try
                {
                    decimal humi = getHumidityIseId == 0 ? 0 : decimal.Parse(values[getHumidityIseId.ToString()]!, ci);
                    string humiString = humi.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
                    // With a temperature already spoken, humidity is appended to the same
                    // sentence; otherwise it starts its own sentence and may add the note that
                    // temperature is unavailable.
                    if (getTemperatureIseId != -1)
                    {
                        speech += $" bei einer Luftfeuchtigkeit von <say-as interpret-as=\"unit\">{humiString}%</say-as>";
                    }
                    else
                    {
                        speech += $"Die Luftfeuchtigkeit {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">{humiString}%</say-as>";
                        if (temperatureNotAvailable)
                        {
                            speech += ". Die Temperatur konnte leider nicht ermittelt werden, da in diesem Raum kein geeignetes Gerät für die Abfrage vorhanden ist";
                        }
                    }
                }
                catch (Exception ex) { return HandleGetHomematicValuesException(ex); }
            }

            speech += ".</speak>";
            return GetSpeechInformationResult(speech, true, false, false, "");
        }

        // Reached only for non-climate information types when no getTemperature heater exists; it
        // then reports temperature and, if available, humidity from query channels instead of
        // heater settings.
        if (!heaterDevices.Any())
        {
            var oci1 = Gateway.GetOperatableChannels(model.Scope, model.Room, model.RoomPrefix, OperationDatapointNameEnum.queryTemperature).FirstOrDefault();
            var oci2 = Gateway.GetOperatableChannels(model.Scope, model.Room, model.RoomPrefix, OperationDatapointNameEnum.queryHumidity).FirstOrDefault();
            if (oci1 == null)
            {
                return GetSpeechInformationResult($"Ich habe im Raum {model.Room} " +
                                                    $"kein Gerät gefunden von welchem die Temperatur ermittelt werden könnte.",
                                                    false, false, false, "");
            }

            resultRoom = FindMatchingRoom(oci1.Rooms, model.Room);
            model.Room = resultRoom;

            // The first id holds the queryTemperature datapoint and the second the queryHumidity
            // datapoint; a second id of 0 means no humidity channel, so only one value is fetched
            // and humidity is left out of the speech.
            int isHumimityId = oci1.OperationDatapointIseIds[OperationDatapointNameEnum.queryTemperature];
            int isTemperatureId = 0;
            if (oci2 != null)
            {
                isTemperatureId = oci2.OperationDatapointIseIds[OperationDatapointNameEnum.queryHumidity];
            }

            var valuesI = isTemperatureId == 0
                ? await Gateway.GetHomematicValues([isHumimityId])
                : await Gateway.GetHomematicValues([isHumimityId, isTemperatureId]);

            try
            {
                decimal tempI = decimal.Parse(valuesI[isHumimityId.ToString()], ci);
                decimal humiI = isTemperatureId == 0 ? 0 : decimal.Parse(valuesI[isTemperatureId.ToString()], ci);
                string tempIString = tempI.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
                string humiIString = humiI.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
                string speechI = isTemperatureId == 0
                    ? $"<speak>Die Temperatur {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">" +
                        $"{tempIString}Grad</say-as>.</speak>"
                    : $"<speak>Die Temperatur {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">" +
                        $"{tempIString}Grad</say-as> bei einer Luftfeuchtigkeit von <say-as interpret-as=\"unit\">{humiIString}%</say-as>.</speak>";

                return GetSpeechInformationResult(speechI, true, false, false, "");
            }
            catch (Exception ex) { return HandleGetHomematicValuesException(ex); }
        }

        // Heater-settings path: the comfort and lowering master values and the target temperature
        // and control mode datapoints are requested for the heater devices found with phonetic
        // names.
        List<string> masterValueNames = [$"{DeviceMasterValueNameEnum.TEMPERATURE_COMFORT}", $"{DeviceMasterValueNameEnum.TEMPERATURE_LOWERING}"];
        List<OperationDatapointNameEnum> operationDatapointNames = [OperationDatapointNameEnum.setTargetTemperature, OperationDatapointNameEnum.controlMode];
        var heaterDevicesWithPhonetic = Gateway.GetAlexaHeaterDevicesWithPhonetic(model.Scope, model.Room, model.RoomPrefix, false);
        if (!heaterDevicesWithPhonetic.Any())
        {
            // When no room is given the device type is spoken as just "Heizung", otherwise
            // followed by prefix and room.
            return GetSpeechInformationResult($"Es tut mir leid, aber ich habe kein Gerät vom Typ " +
                                                $"{(string.IsNullOrEmpty(model.Room) ? "Heizung" : $"Heizung {model.RoomPrefix} {model.Room}")} " +
                                                $"gefunden von welchem die Heizungseinstellung ermittelt werden könnte. " +
                                                $"Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter " +
                                                $"dem Menüpunkt Gewerke einstellen.",
                                                false, false, false, "");
        }

        List<MasterValuesQueryResult> mvs = await Gateway.GetDeviceMasterValues(heaterDevicesWithPhonetic, masterValueNames, operationDatapointNames);
        // The first result that reports an error ends the request with its error text, even if
        // other devices succeeded.
        var mv = mvs.FirstOrDefault(mv => mv.ErrorOccured);
        if (mv != null)
        {
            return GetInformationResult(operationSuccessful: false, mv.ErrorString!);
        }

        var resultMv = mvs.FirstOrDefault();
        // The control mode comes from the first result only; no result or an empty value yields
        // mode 0.
        ThermostateControlModeEnum controlMode = (ThermostateControlModeEnum)(resultMv == null ? 0 : int.Parse(string.IsNullOrEmpty(resultMv.RequestedDatapointValues[OperationDatapointNameEnum.controlMode]
       ) ? "0" : resultMv.RequestedDatapointValues[OperationDatapointNameEnum.controlMode]));

        // The current temperature is read from the first heater, while the target temperature
        // comes from the first heater that has a setTargetTemperature datapoint; these may be
        // different channels.
        var temperatureDevice = heaterDevices.FirstOrDefault();
        var controlDevice = heaterDevices.FirstOrDefault(td => td.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.setTargetTemperature));

        if (temperatureDevice == null || controlDevice == null)
        {
            return GetSpeechInformationResult($"Ich habe im Raum {model.Room} " +
                                                $"kein Gerät gefunden von welchem die Heizungseinstellung ermittelt werden könnte.",
                                                false, false, false, "");
        }

        bool turnedOffByValue = false;
        string turnOffValueString = temperatureDevice.Device.DevicePropertyInfo.TurnOffValue;

        int currentTemperatureIseId = temperatureDevice.OperationDatapointIseIds[OperationDatapointNameEnum.getTemperature];
        int targetTemperatureIseId = controlDevice.OperationDatapointIseIds[OperationDatapointNameEnum.setTargetTemperature];

        model.Room = FindMatchingRoom(temperatureDevice.Rooms, model.Room);

        try
        {
            var values = await Gateway.GetHomematicValues([currentTemperatureIseId, targetTemperatureIseId]);
            decimal temp = decimal.Parse(values[currentTemperatureIseId.ToString()], ci);
            // The variable named humid holds the target temperature read from
            // setTargetTemperature, which is compared with the turn-off value and spoken as the
            // set temperature.
            decimal humid = decimal.Parse(values[targetTemperatureIseId.ToString()], ci);
            string tempString = temp.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();
            string humidString = humid.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",").CleanupEndingsForDecimalString();

            // A device whose turn-off value equals the target temperature is reported as switched
            // off; e.g. turn-off value "4.5" and target 4.5 give the "ausgeschaltet" sentence. An
            // empty turn-off value skips this check.
            if (!string.IsNullOrEmpty(turnOffValueString))
            {
                decimal tov = decimal.Parse(turnOffValueString, ci);
                if (tov == humid)
                {
                    turnedOffByValue = true;
                }
            }

            string speech = turnedOffByValue
                ? $"<speak>Die Temperatur {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">{tempString}Grad</say-as>. " +
                    $"Die Heizung in diesem Raum ist ausgeschaltet im {controlMode.ToSpeakingString()}.</speak>"
                : $"<speak>Die Temperatur {model.RoomPrefix} {model.Room} beträgt zur Zeit <say-as interpret-as=\"unit\">{tempString}Grad</say-as>. " +
                    $"Die Heizung in diesem Raum ist zur Zeit auf <say-as interpret-as=\"unit\">{humidString}Grad</say-as> im {controlMode.ToSpeakingString()}" +
                    $" eingestellt.</speak>";

            return GetSpeechInformationResult(speech, true, false, false, "");
        }
        catch (Exception ex) { return HandleGetHomematicValuesException(ex); }
    }

    #endregion Get Information

    #region YES/NO Intent - General

    /// <summary>
    /// Returns an ActionResult for turn on/off conversations (after answered yes/no)
    /// </summary>
    private async Task<IActionResult?> ReturnActionResultOnYesNoIntentForTurnOnOffIntent(ResponseIntentEnum responseIntent, string sessionId, string responseSessionId,
                                                                                         string? scope,
                                                                                         string deviceUtterance, string singleDeviceUtterance,
                                                                                         string actionUtterance, string singleActionUtterance,
                                                                                         string turnedOnUtterance, string turnedOffUtterance,
                                                                                         string room, string roomPrefix,
                                                                                         bool turnOnActionPossible, bool simulateOnly,
                                                                                         AlexaRequestValues requestValues)
    {
        // Only yes and no intents are handled; any other intent returns null so the caller can go
        // on.
        switch (responseIntent)
        {
            case ResponseIntentEnum.AmazonYesIntent:
                // Data is read under responseSessionId, while sessionId is the entry removed at
                // the end of the conversation.
                AlexaSessionDataTurnedOnOffDevices? responseSessionData = SessionCache.GetSession<AlexaSessionDataTurnedOnOffDevices>(responseSessionId);
                if (responseSessionData == null)
                {
                    return GetSpeechInformationResult(speechData: "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die benötigen Session-Daten konnten nicht ermittelt werden.",
                                                        asSsml: false, noCard: false, leaveSessionOpen: false, variantCardData: "");
                }

                // The first yes after a "tell which" offer speaks the stored list; OnYesAction is
                // changed away from TellWhich, so this branch is not taken again for this data.
                // The session stays open only if a turn-on action is possible.
                if (responseSessionData.OnYesAction == OnYesActionEnum.TellWhich)
                {
                    responseSessionData.OnYesAction = turnOnActionPossible ? OnYesActionEnum.Operate : OnYesActionEnum.None;
                    return GetSpeechInformationResult(responseSessionData.TellWhichSpeechData, true, false, turnOnActionPossible, "");
                }

                // Turning on operates the devices currently off, and turning off operates those
                // currently on.
                var devices = responseSessionData.OnYesOnOffAction == OnYesOnOffActionEnum.TurnOn ? responseSessionData.TurnedOffDevices : responseSessionData.TurnedOnDevices;
                var action = responseSessionData.OnYesOnOffAction == OnYesOnOffActionEnum.TurnOn ? HomematicDeviceActionRequestEnum.TurnOnRequest : HomematicDeviceActionRequestEnum.TurnOffRequest;

                // OperateMultiple performs the action, or only simulates it when simulateOnly is
                // set, and returns the speech that is spoken as plain text.
                string speech = await AlexaSmartHomeDevice.OperateMultiple(ClientLog, HttpClientFactory, devices, Gateway, action, simulateOnly, scope, true,
                                                                            deviceUtterance, singleDeviceUtterance, actionUtterance, singleActionUtterance, turnedOnUtterance, turnedOffUtterance,
                                                                            room, roomPrefix, requestValues, new object[1]);


                LogInformation(responseSessionData.OnYesOnOffAction == OnYesOnOffActionEnum.TurnOn ? "Result          : Devices turned on" : "Result          : Devices turned off");
                // The conversation ends after the action, so a repeated yes finds no session data.
                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(speech, false, false, false, "");

            // A no ends the conversation without changing any device.
            case ResponseIntentEnum.AmazonNoIntent:
                LogInformation("Result          : Answer was no > OK");
                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult("Ok.", false, false, false, "");
        }

        return null;
    }

    /// <summary>
    /// Returns an ActionResult for reset alarm conversations (after answered yes/no)
    /// </summary>
    private async Task<ActionResult?> ReturnActionResultOnYesNoIntentForResetAlarmIntent(ResponseIntentEnum responseIntent, string sessionId, string responseSessionId, string resetValue)
    {
        // Same yes/no structure as the turn-on/off handler, but a yes resets the alarm by writing
        // resetValue into the system variable stored in the session.
        switch (responseIntent)
        {
            case ResponseIntentEnum.AmazonYesIntent:
                AlexaSessionDataTurnedOnOffDevices? responseSessionData = SessionCache.GetSession<AlexaSessionDataTurnedOnOffDevices>(responseSessionId);
                if (responseSessionData == null)
                {
                    return GetSpeechInformationResult(speechData: "Es tut mir leid, aber es ist ein Fehler aufgetreten. Die benötigen Session-Daten konnten nicht ermittelt werden.",
                                                        asSsml: false, noCard: false, leaveSessionOpen: false, variantCardData: "");
                }

                // simulateOnly is fixed to false, so a yes always writes the variable; on failure
                // the returned message is spoken instead of "Ok.".
                var (success, msg) = await responseSessionData.SetVariableDevice.SetSystemVariable(HttpClientFactory, Gateway, simulateOnly: false, resetValue);
                string speech = msg;

                if (success)
                {
                    speech = "Ok.";
                }

                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult(speech, false, false, false, "");

            case ResponseIntentEnum.AmazonNoIntent:
                LogInformation("Result          : Answer was no > OK");
                SessionCache.RemoveSession(sessionId);
                return GetSpeechInformationResult("Ok.", false, false, false, "");
        }

        return null;
    }

    #endregion YES/NO Intent - General

    #region Custom Intent Asking

    /// <summary>
    /// Return an ActionResult when the Device-Group of an Alexa Intent has been processed with a simple yes/no answer required
    /// </summary>
    private ActionResult? ReturnActionResultForSimpleAnswerTurnOnOffIntent(CustomInformationIntentQuestionEnum intentQuestion, string sessionId, bool askedWhich, bool askedWhichNot,
                                                                            string? room, string? roomPrefix, int turnedOnDevices, int turnedOffDevices,
                                                                            string deviceUtterance, string areTurnedOnUtterance, string areTurnedOffUtterance)
    {
        // Builds a leading-space room phrase: prefix "im" and room "Bad" give " im Bad", prefix
        // "im" alone gives " im", and both empty give "", so the sentences need no extra spacing.
        string roomPrefixWithRoom = (!string.IsNullOrEmpty(room) || !string.IsNullOrEmpty(roomPrefix))
                                        ? $"{roomPrefix} {room}".Trim()
                                        : string.Empty;
        if (!string.IsNullOrEmpty(roomPrefixWithRoom))
        {
            roomPrefixWithRoom = $" {roomPrefixWithRoom}";
        }

        // Positive cases are checked first: if both counts are 0, an IsTurnedOn question reaches
        // the second check and is answered "Ja, alle ... sind" plus the turned-on word. With
        // askedWhich set, a question for the devices that are not in the asked state gets "Es sind
        // keine ..."; otherwise null is returned so the caller answers.
        if (intentQuestion == CustomInformationIntentQuestionEnum.IsTurnedOff && turnedOnDevices == 0)
        {
            LogInformation("Result          : Positive, All Devices are off");
            SessionCache.RemoveSession(sessionId);
            if (askedWhich)
            {
                return askedWhichNot ? GetSpeechInformationResult($"Es sind keine {deviceUtterance}{roomPrefixWithRoom} {areTurnedOnUtterance}.", false, false, false, "") : null;
            }

            return GetSpeechInformationResult($"Ja, alle {deviceUtterance}{roomPrefixWithRoom} sind {areTurnedOffUtterance}.", false, false, false, "");
        }

        if (intentQuestion == CustomInformationIntentQuestionEnum.IsTurnedOn && turnedOffDevices == 0)
        {
            LogInformation("Result          : Positive, All Devices are on");
            SessionCache.RemoveSession(sessionId);
            if (askedWhich)
            {
                return askedWhichNot ? GetSpeechInformationResult($"Es sind keine {deviceUtterance}{roomPrefixWithRoom} {areTurnedOffUtterance}.", false, false, false, "") : null;
            }

            return GetSpeechInformationResult($"Ja, alle {deviceUtterance}{roomPrefixWithRoom} sind {areTurnedOnUtterance}.", false, false, false, "");
        }

        //negative
        if (intentQuestion == CustomInformationIntentQuestionEnum.IsTurnedOff && turnedOffDevices == 0)
        {
            LogInformation("Result          : Negative, All Devices are on");
            SessionCache.RemoveSession(sessionId);
            if (askedWhich)
            {
                // Here the answer is swapped: without askedWhichNot the question "which are off"
                // gets "Es sind keine ... aus"; a plain yes/no question returns null for the
                // caller to answer.
                return askedWhichNot ? null : GetSpeechInformationResult($"Es sind keine {deviceUtterance}{roomPrefixWithRoom} {areTurnedOffUtterance}.", false, false, false, "");
            }

            return null;
        }

        if (intentQuestion == CustomInformationIntentQuestionEnum.IsTurnedOn && turnedOnDevices == 0)
        {
            LogInformation("Result          : Negative, All Devices are off");
            SessionCache.RemoveSession(sessionId);
            if (askedWhich)
            {
                return askedWhichNot ? null : GetSpeechInformationResult($"Es sind keine {deviceUtterance}{roomPrefixWithRoom} {areTurnedOnUtterance}.", false, false, false, "");
            }

            return null;
        }

        // Mixed counts match no case; null is returned and the session is kept for the caller's
        // follow-up.
        return null;
    }

    #endregion Custom Intent Asking

    #endregion Alexa Skill / API Endpoint Intent-Logic
}
