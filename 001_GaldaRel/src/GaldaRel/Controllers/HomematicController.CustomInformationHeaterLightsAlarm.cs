/*
 * Answers spoken German questions about heaters, lights, the Homematic system state and triggered
 * smoke detectors, and builds each reply as speech text, mostly SSML. The heater and light
 * handlers follow the same path. First they let a pending yes/no follow-up be handled. Then they
 * read device values through the Gateway, sort the devices into on and off lists and try a short
 * answer. If no short answer applies, they store the lists in the session and call
 * ReturnActionResultForDifferentiatedTurnOnOffIntent. That method writes OnYesAction,
 * OnYesOnOffAction and TellWhichSpeechData into the session data, which is how a later "yes" knows
 * what to say or switch. The smoke detector handler stores a SetVariableDevice the same way, so
 * that a "yes" can reset the alarm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using GaldaRel.Homematic.Entities;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.Enums;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;
using static System.Net.Mime.MediaTypeNames;
using GaldaRel.Models;
using Microsoft.AspNetCore.Http.Features;
using GaldaRel.Controllers.Base;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GaldaRel.Controllers
{
    public partial class HomematicController : BaseController
    {
        /// <summary>
        /// Builds the reply for a mixed state, where some devices are on and others off, and
        /// records in sessionData what a following "yes" should trigger. The outer branch picks the
        /// question: IsTurnedOff, or any other value, which is treated as "are all on". Inside it,
        /// askedWhich picks between listing devices directly and first answering "Nein, nicht alle
        /// ..." with an offer to list them. Singular or plural wording is chosen by whether the
        /// count of the listed group is exactly 1.
        /// </summary>
        private ActionResult ReturnActionResultForDifferentiatedTurnOnOffIntent(CustomInformationIntentQuestionEnum intentQuestion, AlexaSessionDataTurnedOnOffDevices sessionData, bool askedWhich, bool askedWhichNot, string room, string roomPrefix, string turnedOnString, string turnedOffString, string deviceUtterance, string singleDeviceUtterance, string followingUtterance, string singleFollowingUtterance, string areUtterance, string singleAreUtterance, string theseUtterance, string singleTheseUtterance, string askTurnOnUtterance, string askTurnOffUtterance, string areTurnedOnUtterance, string areTurnedOffUtterance, int numTunrnedOn, int numTurnedOff, bool turnOnActionPossible)
        {
            string response;
            // Joins prefix and room, e.g. "im" and "Bad" give "im Bad". If only the room is given,
            // Trim removes the stray space, so "" and "Bad" give "Bad". If both are empty, the
            // result stays empty so no double space appears in the sentence.
            string roomAndPrefix = !string.IsNullOrEmpty(room) || !string.IsNullOrEmpty(roomPrefix) ? (roomPrefix + " " + room).Trim() : string.Empty;
            if(!string.IsNullOrEmpty(roomAndPrefix))
            {
                // The leading space lets the text be appended directly after the device word, e.g.
                // "Heizungen" + " im Bad".
                roomAndPrefix = " " + roomAndPrefix;
            }
            // Passed as the last argument of GetSpeechInformationResult and marks the reply as
            // ending in a question. In the askedWhich branches it stays equal to
            // turnOnActionPossible, because only then is a "Soll ich ..." question appended.
            bool hasFollowingClauseRequest = turnOnActionPossible;

            // The user asked whether everything is off, so the devices that are still on are the
            // ones worth reporting.
            if (intentQuestion == CustomInformationIntentQuestionEnum.IsTurnedOff)
            {
                this.LogInformation("Result          : Different, Not all Devices are off. Turn off?");

                string askTurnOnTurnOffUtterance;
                // When askedWhichNot is set, the reply lists the devices that are not off (the on
                // list) and offers to turn them off; otherwise it lists the off list and offers to
                // turn those on. Example with askedWhichNot, numTunrnedOn 2 and the heater words:
                // "Die folgenden Heizungen sind nicht ausgeschaltet: A, B. Soll ich diese nun
                // ausschalten?"
                if (askedWhich)
                {
                    askTurnOnTurnOffUtterance = turnOnActionPossible ? (askedWhichNot
                        ? numTunrnedOn == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOffUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOffUtterance}?"
                        : numTurnedOff == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOnUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOnUtterance}?")
                        : string.Empty;

                    // Operate tells the follow-up handling to switch devices on "yes"; without an
                    // offered action nothing should happen, so None is stored.
                    sessionData.OnYesAction = turnOnActionPossible ? OnYesActionEnum.Operate : OnYesActionEnum.None;
                    // The stored switching direction matches the question that was just appended:
                    // off for the on list, on for the off list.
                    sessionData.OnYesOnOffAction = turnOnActionPossible ? (askedWhichNot ? OnYesOnOffActionEnum.TurnOff : OnYesOnOffActionEnum.TurnOn) : OnYesOnOffActionEnum.None;

                    response = askedWhichNot
                        ? numTunrnedOn == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} nicht {areTurnedOffUtterance}: {turnedOnString}.{askTurnOnTurnOffUtterance}</speak>" : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} nicht {areTurnedOffUtterance}: {turnedOnString}.{askTurnOnTurnOffUtterance}</speak>"
                        : numTurnedOff == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} {areTurnedOffUtterance}: {turnedOffString}.{askTurnOnTurnOffUtterance}</speak>" : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} {areTurnedOffUtterance}: {turnedOffString}.{askTurnOnTurnOffUtterance}</speak>";
                }
                else
                {
                    // This reply always ends with "Möchtest du wissen ...", so it is marked as a
                    // question whatever turnOnActionPossible is.
                    hasFollowingClauseRequest = true;

                    // Prepared now and appended to the deferred listing below, so the answer to
                    // "which ones?" can itself offer to turn the on devices off.
                    askTurnOnTurnOffUtterance = !turnOnActionPossible ? string.Empty : (numTunrnedOn == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOffUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOffUtterance}?");

                    // TellWhich makes a "yes" speak the stored TellWhichSpeechData instead of
                    // switching anything.
                    sessionData.OnYesAction = OnYesActionEnum.TellWhich;
                    // Lists the devices that are on, since the question was whether all are off.
                    sessionData.TellWhichSpeechData = numTunrnedOn == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} {areTurnedOnUtterance}: {turnedOnString}.{askTurnOnTurnOffUtterance}</speak>"
                        : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} {areTurnedOnUtterance}: {turnedOnString}.{askTurnOnTurnOffUtterance}</speak>";
                    // Preset to TurnOff so that the offer inside TellWhichSpeechData already has
                    // its direction stored.
                    sessionData.OnYesOnOffAction = OnYesOnOffActionEnum.TurnOff;

                    // Short negative answer that names no devices yet and asks whether to list
                    // those still on.
                    response = $"<speak>Nein, nicht alle {deviceUtterance}{roomAndPrefix} sind {areTurnedOffUtterance}. Möchtest du wissen welche {deviceUtterance}{roomAndPrefix} {areTurnedOnUtterance} sind?</speak>";

                }
                // Returning here keeps the "are all on" handling below from running for the
                // IsTurnedOff question.
                return GetSpeechInformationResult(response, true, false, hasFollowingClauseRequest);
            }

            // Mirror of the branch above: the user asked whether everything is on, so the devices
            // that are off are the ones worth reporting.
            this.LogInformation("Result          : Different, Not all Devices are on. Turn on?");

            string askTurnOffTurnOnUtterance;
            if (askedWhich)
            {
                // askedWhichNot lists the off devices and offers to turn them on; otherwise it
                // lists the on devices and offers to turn them off.
                askTurnOffTurnOnUtterance = turnOnActionPossible ? (askedWhichNot
                    ? numTurnedOff == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOnUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOnUtterance}?" 
                    : numTunrnedOn == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOffUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOffUtterance}?")
                    : string.Empty;

                // The follow-up switches devices on "yes" only when an action was offered.
                sessionData.OnYesAction = turnOnActionPossible ? OnYesActionEnum.Operate : OnYesActionEnum.None;
                sessionData.OnYesOnOffAction = askedWhichNot ? OnYesOnOffActionEnum.TurnOn : OnYesOnOffActionEnum.TurnOff;

                // Example with askedWhichNot, numTurnedOff 1 and the light words: "Das folgende
                // Gerät ist nicht eingeschaltet: Flur. Soll ich dies nun einschalten?"
                response = askedWhichNot ? numTurnedOff == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} nicht {areTurnedOnUtterance}: {turnedOffString}.{askTurnOffTurnOnUtterance}</speak>"
                    : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} nicht {areTurnedOnUtterance}: {turnedOffString}.{askTurnOffTurnOnUtterance}</speak>"
                    : numTunrnedOn == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} {areTurnedOnUtterance}: {turnedOnString}.{askTurnOffTurnOnUtterance}</speak>" : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} {areTurnedOnUtterance}: {turnedOnString}.{askTurnOffTurnOnUtterance}</speak>";
            }
            else
            {
                // Always a question, because the reply asks whether to list the devices that are
                // off.
                hasFollowingClauseRequest = true;

                askTurnOffTurnOnUtterance = !turnOnActionPossible ? string.Empty : (numTurnedOff == 1 ? $" Soll ich {singleTheseUtterance} nun {askTurnOnUtterance}?" : $" Soll ich {theseUtterance} nun {askTurnOnUtterance}?");

                sessionData.OnYesAction = OnYesActionEnum.TellWhich;
                // Deferred listing of the off devices, spoken only if the user answers "yes".
                sessionData.TellWhichSpeechData = numTurnedOff == 1 ? $"<speak>{singleFollowingUtterance} {singleDeviceUtterance}{roomAndPrefix} {singleAreUtterance} {areTurnedOffUtterance}: {turnedOffString}.{askTurnOffTurnOnUtterance}</speak>"
                    : $"<speak>{followingUtterance} {deviceUtterance}{roomAndPrefix} {areUtterance} {areTurnedOffUtterance}: {turnedOffString}.{askTurnOffTurnOnUtterance}</speak>";
                // Preset to TurnOn, matching the offer appended inside TellWhichSpeechData.
                sessionData.OnYesOnOffAction = OnYesOnOffActionEnum.TurnOn;

                    response = $"<speak>Nein, nicht alle {deviceUtterance}{roomAndPrefix} sind {areTurnedOnUtterance}. Möchtest du wissen welche {deviceUtterance}{roomAndPrefix} {areTurnedOffUtterance} sind?</speak>";
            }

            return GetSpeechInformationResult(response, true, false, hasFollowingClauseRequest);
        }

        /// <summary>
        /// Answers "are the heaters on/off?" for a scope and optional room. It reads each heater's
        /// comfort and lowering temperatures together with its current target temperature and
        /// control mode, then classifies each heater as on or off. The counts, the two lists and
        /// the spoken per-device text are then passed to the shared short-answer and mixed-state
        /// helpers.
        /// </summary>
        private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_Heater(CustomInformationIntentQuestionEnum intentQuestion, bool askedWhich, bool askedWhichNot,
            string room, string roomPrefix, string scope, string sessionId, ResponseIntentEnum responseIntent, string responseSessionId, bool simulateOnly, AlexaRequestValues requestValues)
        {

            // If this request answers an earlier yes/no question from the session, the helper
            // returns the finished result and the method stops; null means it is a fresh question.
            var actionResult = await ReturnActionResultOnYesNoIntentForTurnOnOffIntent(responseIntent, sessionId, responseSessionId, scope, "Heizungen", "Heizung", "Es wurden", "Es wurde",
                 "eingeschaltet", "ausgeschaltet", room, roomPrefix, true, simulateOnly, requestValues);
            if (actionResult != null)
            {
                return actionResult;
            }

            this.LogInformation("Action          : Get master and temperature values of all heater devices");
            // Two groups of values are requested per device: the stored settings for comfort and
            // lowering temperature, and the live datapoints for target temperature and control
            // mode. All four are read in the loop below.
            var devicemasterValueNames = new List<string> { $"{DeviceMasterValueNameEnum.TEMPERATURE_COMFORT}", $"{DeviceMasterValueNameEnum.TEMPERATURE_LOWERING}" };
            var operationDatapointNames = new List<OperationDatapointNameEnum> { OperationDatapointNameEnum.setTargetTemperature, OperationDatapointNameEnum.controlMode };

            var heaterDevices = this.Gateway.GetAlexaHeaterDevices(scope, room, false);
            if (!heaterDevices.Any())
            {
                // Removing the session keeps an earlier follow-up state from being applied to a
                // later "yes".
                this.SessionCache.RemoveSession(sessionId); 
                return this.GetSpeechInformationResult(string.IsNullOrEmpty(room) ? "Es tut mir leid, aber ich habe kein Gerät vom Typ Heizung gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen." : $"Es tut mir leid, aber ich habe kein Gerät vom Typ Heizung {roomPrefix} {room} gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen.",
                    false, false, false);
            }

            var values = await this.Gateway.GetDeviceMasterValues(heaterDevices, devicemasterValueNames, operationDatapointNames);

            this.LogInformation("Action          : Parsing values");

            // The first device whose query failed aborts the whole answer, and its error text is
            // returned instead of a partial list.
            var masterValuesQueryResultError = values.FirstOrDefault(mv => mv.ErrorOccured);
            if (masterValuesQueryResultError != null)
            {
                this.SessionCache.RemoveSession(sessionId);
                return this.GetInformationResult(false, masterValuesQueryResultError.ErrorString);
            }

            // en-GB uses "." as decimal separator, so values such as "21.5" parse the same
            // regardless of the server's culture.
            var cinfoEng = new CultureInfo("en-GB");
            int onCount = 0, offCount = 0;
            var response = string.Empty;
            var responseOff = string.Empty;
            var turnedOnDevices = new List<AlexaSmartHomeDevice>();
            var turnedOffDevices = new List<AlexaSmartHomeDevice>();
            foreach (var value in values)
            {
                var turnOff = string.Empty;
                bool deviceOff = false;
                // The channel that carries the target temperature datapoint leads to the device's
                // TurnOffValue, the target temperature that stands for "off".
                var operatableChannel = value.AlexaSmartHomeDevice.OperatableChannels.FirstOrDefault(oc => oc.OperationDatapointIseIds.ContainsKey(OperationDatapointNameEnum.setTargetTemperature));
                if(operatableChannel != null)
                {
                    turnOff = operatableChannel.Device.DevicePropertyInfo.TurnOffValue;
                }
                decimal minTemperature = decimal.Parse(value.MasterValues[$"{DeviceMasterValueNameEnum.TEMPERATURE_LOWERING}"], cinfoEng);
                decimal ecoTemperature = decimal.Parse(value.MasterValues[$"{DeviceMasterValueNameEnum.TEMPERATURE_COMFORT}"], cinfoEng);
                var setTemperatureString = value.RequestedDatapointValues[OperationDatapointNameEnum.setTargetTemperature];
                decimal setTemperature = decimal.Parse(setTemperatureString, cinfoEng);
                ThermostateControlModeEnum controlMode;

                // deviceOff only changes the wording below ("ausgeschaltet" instead of a
                // temperature); it does not decide whether the heater is counted as on or off.
                if(!string.IsNullOrEmpty(turnOff))
                {
                    decimal turnOffTemperature = decimal.Parse(turnOff, cinfoEng);
                    if(turnOffTemperature == setTemperature)
                    {
                        deviceOff = true;
                    }
                }

                // The controlMode datapoint holds an integer that is cast straight to
                // ThermostateControlModeEnum.
                controlMode = (ThermostateControlModeEnum)int.Parse(value.RequestedDatapointValues[OperationDatapointNameEnum.controlMode]);
                // A heater counts as off when its target is at or below the lowering temperature,
                // or when it is in Auto mode below the comfort temperature. Example with lowering
                // 17 and comfort 21: a target of 19 counts as on in other modes but off in Auto,
                // and a target of 17 counts as off in any mode.
                if (setTemperature <= minTemperature || (controlMode == ThermostateControlModeEnum.Auto && setTemperature < ecoTemperature))
                {
                    offCount++;
                    turnedOffDevices.Add(value.AlexaSmartHomeDevice);

                    if(deviceOff)
                    {
                        responseOff += string.IsNullOrEmpty(responseOff) ? value.AlexaSmartHomeDevice.FriendlyName + ", ausgeschaltet im " + controlMode.ToSpeakingString() : ", " + value.AlexaSmartHomeDevice.FriendlyName + ", ausgeschaltet im " + controlMode.ToSpeakingString();
                    }
                    else
                    {
                        // The raw value, e.g. "21.5", is spoken in German form "21,5" after
                        // CleanupEndingsForDecimalString, wrapped in an SSML say-as unit tag
                        // followed by the mode. The empty check keeps a comma from appearing
                        // before the first entry.
                        responseOff += string.IsNullOrEmpty(responseOff) ? $"{value.AlexaSmartHomeDevice.FriendlyName}, eingestellt auf <say-as interpret-as=\"unit\">{setTemperatureString.Replace(".", ",").CleanupEndingsForDecimalString()}Grad</say-as> im {controlMode.ToSpeakingString()}" 
                            : $", {value.AlexaSmartHomeDevice.FriendlyName}, eingestellt auf <say-as interpret-as=\"unit\">{setTemperatureString.Replace(".", ",").CleanupEndingsForDecimalString()}Grad</say-as> im {controlMode.ToSpeakingString()}";
                    }
                }
                else
                {
                    onCount++;
                    turnedOnDevices.Add(value.AlexaSmartHomeDevice);
                    response += string.IsNullOrEmpty(response) ? $"{value.AlexaSmartHomeDevice.FriendlyName}, eingestellt auf <say-as interpret-as=\"unit\">{setTemperatureString.Replace(".", ",").CleanupEndingsForDecimalString()}Grad</say-as> im {controlMode.ToSpeakingString()}" 
                        : $", {value.AlexaSmartHomeDevice.FriendlyName}, eingestellt auf <say-as interpret-as=\"unit\">{setTemperatureString.Replace(".", ",").CleanupEndingsForDecimalString()}Grad</say-as> im {controlMode.ToSpeakingString()}";
                }
            }

            // The helper gets the counts and, when it returns a result, that answer is used; null
            // means the detailed mixed-state reply is needed.
            var actionResult2 = ReturnActionResultForSimpleAnswerTurnOnOffIntent(intentQuestion, sessionId, askedWhich, askedWhichNot, room, roomPrefix, onCount, offCount, "Heizungen", "eingeschaltet", "ausgeschaltet");
            if (actionResult2 != null)
            {
                return actionResult2;
            }

            // The values and both device lists are kept in the session so that a later "yes" can
            // operate on exactly these heaters.
            var sessionInformation = this.SessionCache.AddOrUpdateSession(sessionId);
            var sessdionData = new AlexaSessionDataTurnedOnOffDevices { MasterValues = values, OnOffDevices = heaterDevices, TurnedOffDevices = turnedOffDevices, TurnedOnDevices = turnedOnDevices };
            sessionInformation.SessionData = sessdionData;
            // The word forms are passed in the order of the helper's parameters: plural and
            // singular of device, "following", "are" and "these", then the verbs to ask and the
            // participles. response holds the on list and responseOff the off list.
            return this.ReturnActionResultForDifferentiatedTurnOnOffIntent(intentQuestion, sessdionData, askedWhich, askedWhichNot, room, roomPrefix, response, responseOff, "Heizungen", "Heizung", "Die folgenden", "Die folgende", 
                "sind", "ist", "diese", "diese", "einschalten", "ausschalten", "eingeschaltet", "ausgeschaltet", onCount, offCount, true);
        }

        /// <summary>
        /// Reports whether the central unit lists unreachable devices. Any exception from the
        /// gateway call or the text building is logged with EventId 1 and answered with a spoken
        /// apology instead of being passed up.
        /// </summary>
        private async Task<IActionResult> GetInformation_HomematicSystemState()
        {
            try
            {
                var response = await this.Gateway.GetHomematicSystemState();
                if (!response.UnreachableDevices.Any())
                {
                    return this.GetSpeechInformationResult("Der Status der Homematic Zentrale ist in Ordnung. Es liegen keine Meldungen vor.", 
                        false, false, false);
                }

                var information = "Es liegen Meldungen vor. Die folgenden Geräte sind nicht erreichbar: ";
                var informationDevices = string.Empty;

                // Joins the names with "; ", e.g. A and B give "A; B", so the list follows the
                // colon of the fixed opening sentence.
                foreach (var device in response.UnreachableDevices)
                {
                    if (string.IsNullOrEmpty(informationDevices))
                    {
                        informationDevices = device;
                    }
                    else
                    {
                        informationDevices += "; " + device;
                    }
                }

                return this.GetSpeechInformationResult(information + informationDevices, false, false, false);
            }
            catch (Exception e)
            {
                this.Logger.LogError(new EventId(1), e, "Unhandled Exception in GetInformation_HomematicSystemState occured");
                return this.GetSpeechInformationResult("Es tut mir leid, aber bei der Abfrage des Systemstatus ist ein Fehler aufgetreten.",
                    false, false, false);
            }
        }

        /// <summary>
        /// Answers which smoke detectors have triggered by reading the system variable
        /// "Rauchmelder" and, if it holds text, offers to reset the alarm.
        /// </summary>
        private async Task<IActionResult> GetInformation_CustomInformationHasAlarm_Firesensor(string sessionId, ResponseIntentEnum responseIntent, string responseSessionId)
        {

            // A yes/no answer to an earlier reset offer is handled here, and the method stops if a
            // result comes back.
            var actionResult = await ReturnActionResultOnYesNoIntentForResetAlarmIntent(responseIntent, sessionId, responseSessionId, string.Empty);
            if (actionResult != null)
            {
                return actionResult;
            }

            // The names of the triggered detectors come only from this system variable, which has
            // to exist on the central unit and be filled by a program there.
            var fireVariable = this.Gateway.GetSystemvariable("Rauchmelder");
            if (fireVariable == null)
            {
                return this.GetSpeechInformationResult("Es tut mir leid, aber ich konnte in deiner Homematic Zentrale keine Systemvariable mit dem Namen Rauchmelder finden. Damit die zuletzt ausgelösten Rauchmelder ermittelt werden können benötigst du diese Systemvariable und ein Programm welches diese füllt. Dazu gibt es bereits eine fertige Lösung. Bitte besuche die HConnect Homepage und schaue im Bereich Anleitungen nach. Dort finden sich die genauen Anweisungen zur Einrichtung dieser Funktion.", false, false, false);
            }

            Systemvariable variableValue;
            try
            {
                var systemvariableValue = await this.Gateway.GetHomematicSystemvariableValue(fireVariable.IseId);
                // A null result, an empty result or a result without this variable's id all lead
                // to the same apology; exceptions from the query go to the catch below.
                if (systemvariableValue == null || !systemvariableValue.Any() || !systemvariableValue.ContainsKey(fireVariable.IseId))
                {
                    return this.GetSpeechInformationResult("Es tut mir leid, aber der Wert der Systemvariable mit dem Namen Rauchmelder konnte nicht ermittelt werden. Bitte prüfe die Verbindung deiner Homematic Zentrale.", false, false, false);
                }

                variableValue = systemvariableValue[fireVariable.IseId];
            }
            catch (Exception)
            {
                return this.GetSpeechInformationResult("Es tut mir leid, aber der Wert der Systemvariable mit dem Namen Rauchmelder konnte nicht ermittelt werden. Bei der Anfrage an deine Homematic-Zentrale ist ein Fehler aufgetreten. Bitte prüfe die Verbindung deiner Homematic Zentrale und versuche es erneut.",
                   false, false, false);

            }

            var response = variableValue.Value;
            
            // An empty variable value is taken to mean that no detector has triggered, so no
            // session state is stored.
            if (string.IsNullOrEmpty(response))
            {
                return this.GetSpeechInformationResult("Keine Rauchmelder haben ausgelöst.", false, false, false);
            }
            else
            {
                // Stores the variable's device with OnYesAction Operate so that a "yes" can reset
                // the alarm; the last argument marks the reply as a question.
                var sessionInformation = this.SessionCache.AddOrUpdateSession(sessionId);
                var sessdionData = new AlexaSessionDataTurnedOnOffDevices { SetVariableDevice = this.Gateway.GetAlexaSystemVariableDevice("Rauchmelder"), OnYesAction = OnYesActionEnum.Operate };
                sessionInformation.SessionData = sessdionData;

                response = "Die folgenden Rauchmelder haben ausgelöst. " + response + ". Möchtest du die Meldung zurück setzen?";

                return this.GetSpeechInformationResult(response, false, false, true);
            }
        }

        /// <summary>
        /// Answers "are the lights on/off?" using one on/off state datapoint per device. It follows
        /// the same flow as the heater handler: pending yes/no check, read values, classify, short
        /// answer, otherwise the detailed mixed-state reply with session data.
        /// </summary>
        private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_Lights(CustomInformationIntentQuestionEnum intentQuestion, bool askedWhich, bool askedWhichNot,
            string room, string roomPrefix, string scope, string sessionId, ResponseIntentEnum responseIntent, string responseSessionId, bool simulateOnly, AlexaRequestValues requestValues)
        {

            var actionResult = await ReturnActionResultOnYesNoIntentForTurnOnOffIntent(responseIntent, sessionId, responseSessionId, scope, "Geräte", "Gerät", "Es wurden", "Es wurde", 
                "eingeschaltet", "ausgeschaltet", room, roomPrefix, true, simulateOnly, requestValues);
            if (actionResult != null)
            {
                return actionResult;
            }

            this.LogInformation("Action          : Get state values of all light devices");
            // Every light is read through the same queryOnOffState datapoint; dimmers report a
            // level value here as well.
            var onOffDatapointName = OperationDatapointNameEnum.queryOnOffState;
            var lightDevices = this.Gateway.GetAlexaLightDevices(scope, room);
            if (!lightDevices.Any())
            {
                this.SessionCache.RemoveSession(sessionId);
                return this.GetSpeechInformationResult(string.IsNullOrEmpty(room) ? "Es tut mir leid, aber ich habe kein Gerät vom Typ Licht gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen." : $"Es tut mir leid, aber ich habe kein Gerät vom Typ Licht {roomPrefix} {room} gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen.",
                    false, false, false);
            }

            var values = await this.Gateway.GetHomematicValues(lightDevices, onOffDatapointName);

            
            this.LogInformation("Action          : Parsing values");

            // The first failed device query aborts the answer and its error text is returned.
            var masterValuesQueryResultError = values.FirstOrDefault(mv => mv.ErrorOccured);
            if (masterValuesQueryResultError != null)
            {
                this.SessionCache.RemoveSession(sessionId);
                return this.GetInformationResult(false, masterValuesQueryResultError.ErrorString);
            }

            int onCount = 0, offCount = 0;
            var response = string.Empty;
            var responseOff = string.Empty;
            var turnedOnDevices = new List<AlexaSmartHomeDevice>();
            var turnedOffDevices = new List<AlexaSmartHomeDevice>();
            foreach (var value in values)
            {
                string onOffValue = value.RequestedDatapointValues[onOffDatapointName];
                string queryOffStateValue = value.QueryOffStateValue;
                // A light counts as off only when its state matches the device's own
                // QueryOffStateValue, ignoring case; any other value, including a dim level,
                // counts as on.
                if (onOffValue.Equals(queryOffStateValue, StringComparison.OrdinalIgnoreCase))
                {
                    offCount++;
                    turnedOffDevices.Add(value.AlexaSmartHomeDevice);
                    responseOff += string.IsNullOrEmpty(responseOff) ? value.AlexaSmartHomeDevice.FriendlyName : ", " + value.AlexaSmartHomeDevice.FriendlyName;
                }
                else
                {
                    onCount++;
                    turnedOnDevices.Add(value.AlexaSmartHomeDevice);
                    // For values that the helper turns into a percent text, the level is spoken as
                    // a say-as unit with "%". If the helper returns empty text, only the device
                    // name is spoken.
                    var percentValue = onOffValue.HomematicDecimalValueStringToSpeakingString(true);
                    if(!string.IsNullOrEmpty(percentValue))
                    {
                        percentValue = ", eingestellt auf <say-as interpret-as=\"unit\">" + percentValue + "%</say-as>";
                    }

                    response += string.IsNullOrEmpty(response) ? value.AlexaSmartHomeDevice.FriendlyName + percentValue : ", " + value.AlexaSmartHomeDevice.FriendlyName + percentValue;
                }
            }

            var actionResult2 = ReturnActionResultForSimpleAnswerTurnOnOffIntent(intentQuestion, sessionId, askedWhich, askedWhichNot, room, roomPrefix, onCount, offCount, "Geräte", "eingeschaltet", "ausgeschaltet");
            if (actionResult2 != null)
            {
                return actionResult2;
            }

            // The light values and both lists are kept in the session for a following "yes".
            var sessionInformation = this.SessionCache.AddOrUpdateSession(sessionId);
            var sessdionData = new AlexaSessionDataTurnedOnOffDevices { MasterValues = values, OnOffDevices = lightDevices, TurnedOffDevices = turnedOffDevices, TurnedOnDevices = turnedOnDevices };
            sessionInformation.SessionData = sessdionData;

            // Same call as for heaters, but with neuter singular forms ("Das folgende", "dies"),
            // since the device word here is "Gerät".
            return this.ReturnActionResultForDifferentiatedTurnOnOffIntent(intentQuestion, sessdionData, askedWhich, askedWhichNot, room, roomPrefix, response, responseOff, "Geräte", "Gerät", "Die folgenden", "Das folgende",
                "sind", "ist", "diese", "dies", "einschalten", "ausschalten", "eingeschaltet", "ausgeschaltet", onCount, offCount, true);
        }
    }
}
