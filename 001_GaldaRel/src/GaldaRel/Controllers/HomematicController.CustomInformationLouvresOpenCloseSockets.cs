/*
 * Answers spoken questions about which louvres, windows or doors, and sockets are in which state.
 * Each handler follows the same path. It first lets the yes/no follow-up handler answer. Otherwise
 * it asks the Gateway for the matching devices and reads their on/off datapoint, then sorts the
 * devices into two groups with counts and comma-joined names. A short answer is tried first.
 * Otherwise the groups are stored in the session cache under sessionId and a detailed answer is
 * built. The German wording for each device type is passed in as arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALDANEX.Amazon.Alexa.Models;
using Microsoft.AspNetCore.Mvc;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.Controllers.Base;
using Microsoft.AspNetCore.WebUtilities;

namespace GaldaRel.Controllers;

public partial class HomematicController : BaseController
{
    /// <summary>
    /// Builds the answer for louvres: runs the follow-up check, loads and sorts the louvre devices,
    /// and adds each one's opening level to the spoken list of names.
    /// </summary>
    private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_Louvres(CustomInformationIntentQuestionEnum intentQuestion, bool askedWhich, bool askedWhichNot, string room, string roomPrefix, string scope, string sessionId, ResponseIntentEnum responseIntent, string responseSessionId, bool simulateOnly, AlexaRequestValues requestValues)
    {
        // Runs first so that a reply to an earlier question in the same conversation is handled
        // before any new device query is made; the plural and singular German nouns, verbs and
        // state words are passed so it can phrase its answer.
        var actionResult = await ReturnActionResultOnYesNoIntentForTurnOnOffIntent(responseIntent, sessionId, responseSessionId, scope, "Jalousien", "Jalousie", "Es wurden", "Es wurde", "geöffnet", "geschlossen", room, roomPrefix, true, simulateOnly, requestValues);

        // A non-null result means the follow-up handler produced the whole response, so the state
        // query below is skipped.
        if (actionResult != null) { return actionResult; }

        LogInformation("Action          : Get state values of all louvres devices");

        var onOffDatapointName = OperationDatapointNameEnum.queryOnOffState;
        // The device list is narrowed by scope and room; an empty room gives the broader set, as
        // the two apology texts below show.
        var louvresDevices = Gateway.GetAlexaLouvreDevices(scope, room);

        if (!louvresDevices.Any())
        {
            // The session is dropped before the apology so that no device groups from an earlier
            // question stay cached for this conversation.
            SessionCache.RemoveSession(sessionId);
            return GetSpeechInformationResult(string.IsNullOrEmpty(room) ? "Es tut mir leid, aber ich habe kein Gerät vom Typ Jalousie gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen." : $"Es tut mir leid, aber ich habe kein Gerät vom Typ Jalousie {roomPrefix} {room} gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen.");
        }

        // Reads only the on/off datapoint for every louvre; each result carries its device, its
        // values, its off-state value and an error flag.
        var masterValueQueryResults = await Gateway.GetHomematicValues(louvresDevices, onOffDatapointName);

        LogInformation("Action          : Parsing values");

        // Any single failed read aborts the whole answer, and the first error's text becomes the
        // spoken result.
        var errorMasterValueQueryResult = masterValueQueryResults.FirstOrDefault(mv => mv.ErrorOccured);

        if (errorMasterValueQueryResult != null)
        {
            SessionCache.RemoveSession(sessionId);
            return GetInformationResult(false, errorMasterValueQueryResult.ErrorString);
        }

        // Counters and name lists for the two groups; the counts drive the wording choice between
        // singular and plural in the answer helpers.
        int countTurnedOff = 0;
        int countTurnedOn = 0;
        string turnedOffNames = string.Empty;
        string turnedOnNames = string.Empty;

        var turnedOffValues = new List<AlexaSmartHomeDevice>();
        var turnedOnValues = new List<AlexaSmartHomeDevice>();

        foreach (var masterValueQueryResult in masterValueQueryResults)
        {
            var value = masterValueQueryResult.RequestedDatapointValues[onOffDatapointName];

            var queryOffValue = masterValueQueryResult.QueryOffStateValue;

            // A device whose datapoint value equals its own QueryOffStateValue, compared ordinally
            // and ignoring case, is counted in countTurnedOn and listed in turnedOnNames; every
            // other value lands in the off branch.
            if (value.Equals(queryOffValue, StringComparison.OrdinalIgnoreCase))
            {
                countTurnedOn++;
                turnedOnValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);

                // Joins names with ", " only after the first one, so a first device "Küche"
                // followed by "Bad" gives "Küche, Bad" with no leading separator.
                turnedOnNames += string.IsNullOrEmpty(turnedOnNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName;
            }
            else
            {
                countTurnedOff++;

                turnedOffValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);

                // Turns the raw datapoint value into a spoken percent string; an empty result
                // means no level is appended to the device name.
                var levelPercent = value.HomematicDecimalValueStringToSpeakingString(isIntPercentValue: true);

                if (!string.IsNullOrEmpty(levelPercent))
                {
                    // Wraps the percent in an SSML say-as unit tag. A converted value of "40"
                    // yields ", geöffnet zu <say-as interpret-as="unit">40%</say-as>" after the
                    // name.
                    levelPercent = ", geöffnet zu <say-as interpret-as=\"unit\">" + levelPercent + "%</say-as>";
                }

                turnedOffNames += string.IsNullOrEmpty(turnedOffNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName + levelPercent : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName + levelPercent;
            }
        }

        // The short answer uses only the counts; when it returns a result, nothing is cached and
        // the detailed answer is not built.
        actionResult = ReturnActionResultForSimpleAnswerTurnOnOffIntent(intentQuestion, sessionId, askedWhich, askedWhichNot, room, roomPrefix, countTurnedOff, countTurnedOn, "Jalousien", "geöffnet", "geschlossen");
        if (actionResult != null) { return actionResult; }

        var session = SessionCache.AddOrUpdateSession(sessionId);
        // TurnedOffDevices receives the list filled in the matching branch and TurnedOnDevices the
        // list from the other branch, so anything reading this session data must use the same
        // pairing.
        var sessionData = new AlexaSessionDataTurnedOnOffDevices { MasterValues = masterValueQueryResults, OnOffDevices = louvresDevices, TurnedOffDevices = turnedOnValues, TurnedOnDevices = turnedOffValues };
        session.SessionData = sessionData;

        // The name strings and counts are passed separately from sessionData, so the spoken lists
        // and the cached device lists come from the same loop pass.
        return ReturnActionResultForDifferentiatedTurnOnOffIntent(intentQuestion, sessionData, askedWhich, askedWhichNot, room, roomPrefix,
            turnedOffNames, turnedOnNames, "Jalousien", "Jalousie", "Die folgenden", "Die folgende", "sind", "ist",
            "diese", "diese", "öffnen", "schliessen", "geöffnet", "geschlossen",
            countTurnedOff, countTurnedOn, true);
    }

    /// <summary>
    /// Handles window and door questions through one path. The scope picks the German nouns and the
    /// Homematic trade used to filter shutter devices, and the rest mirrors the louvre handler
    /// without level percentages.
    /// </summary>
    private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_OpenClose(CustomInformationIntentQuestionEnum intentQuestion, CustomInformationIntentScopeEnum intentScope, bool askedWhich, bool askedWhichNot, string room, string roomPrefix, string scope, string sessionId, ResponseIntentEnum responseIntent, string responseSessionId, bool simulateOnly, AlexaRequestValues requestValues)
    {
        // These defaults stay in effect for any scope other than Windows or Doors, so such
        // questions speak of generic "Geräte".
        string deviceUtterance = "Geräte";
        string singleDeviceUtterance = "Gerät";
        string wereUtterance = "Es wurden";
        string singleWereUtterance = "Es wurde";
        string followingUtterance = "Die folgenden";
        string singleFollowingUtterance = "Die folgende";
        string areUtterance = "sind";
        string singleAreUtterance = "ist";
        string theseUtterance = "diese";
        string singleTheseUtterance = "dies";
        string askTurnOffUtterance = "schließen";
        string askTurnOnUtterance = "öffnen";
        string areTurnedOffUtterance = "geschlossen";
        string areTurnedOnUtteracne = "geöffnet";

        // Unknown stays the trade unless the switch below matches, and it is passed unchanged to
        // the device lookup.
        HomematicTradeEnum trade = HomematicTradeEnum.Unknown;

        switch (intentScope)
        {
            case CustomInformationIntentScopeEnum.Windows:
                deviceUtterance = "Fenster";
                singleDeviceUtterance = "Fenster";
                wereUtterance = "Es wurden";
                singleWereUtterance = "Es wurde";
                followingUtterance = "Die folgenden";
                // Windows uses the neuter article "Das folgende" for a single item, while doors
                // keep the feminine default.
                singleFollowingUtterance = "Das folgende";
                trade = HomematicTradeEnum.Window;
                break;
            case CustomInformationIntentScopeEnum.Doors:
                deviceUtterance = "Türen";
                singleDeviceUtterance = "Tür";
                wereUtterance = "Es wurden";
                singleWereUtterance = "Es wurde";
                followingUtterance = "Die folgenden";
                singleFollowingUtterance = "Die folgende";
                trade = HomematicTradeEnum.Door;
                break;
        }

        // Unlike the louvre and socket handlers, this call passes false as the flag before
        // simulateOnly; the same false goes to the detailed answer at the end.
        var actionResult = await ReturnActionResultOnYesNoIntentForTurnOnOffIntent(responseIntent, sessionId, responseSessionId, scope, deviceUtterance, singleDeviceUtterance, wereUtterance, singleWereUtterance, areTurnedOnUtteracne, areTurnedOffUtterance, room, roomPrefix, false, simulateOnly, requestValues);

        if (actionResult != null) { return actionResult; }

        LogInformation("Action          : Get state values of all doorShutter/windowShutter devices");

        var onOffDatapointName = OperationDatapointNameEnum.queryOnOffState;
        // The trade chosen by the switch narrows the shutter devices to windows or doors.
        var shutterDevices = Gateway.GetAlexaShutterDevices(scope, room, trade);

        if (!shutterDevices.Any())
        {
            SessionCache.RemoveSession(sessionId);
            return GetSpeechInformationResult(string.IsNullOrEmpty(room) ? "Es tut mir leid, aber ich habe kein Gerät vom Typ " + singleDeviceUtterance +" gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen." : $"Es tut mir leid, aber ich habe kein Gerät vom Typ {singleDeviceUtterance} {roomPrefix} {room} gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen.");
        }

        var masterValueQueryResults = await Gateway.GetHomematicValues(shutterDevices, onOffDatapointName);

        LogInformation("Action          : Parsing values");

        var errorMasterValueQueryResult = masterValueQueryResults.FirstOrDefault(mv => mv.ErrorOccured);

        if (errorMasterValueQueryResult != null)
        {
            SessionCache.RemoveSession(sessionId);
            return GetInformationResult(false, errorMasterValueQueryResult.ErrorString);
        }

        int countTurnedOff = 0;
        int countTurnedOn = 0;
        string turnedOffNames = string.Empty;
        string turnedOnNames = string.Empty;
        var turnedOffValues = new List<AlexaSmartHomeDevice>();
        var turnedOnValues = new List<AlexaSmartHomeDevice>();

        foreach (var masterValueQueryResult in masterValueQueryResults)
        {
            var value = masterValueQueryResult.RequestedDatapointValues[onOffDatapointName];

            var queryOffValue = masterValueQueryResult.QueryOffStateValue;

            // Uses the same match rule as the louvres. A match counts toward countTurnedOn, which
            // is phrased with areTurnedOnUtteracne ("geöffnet") in the short answer.
            if (value.Equals(queryOffValue, StringComparison.OrdinalIgnoreCase))
            {
                countTurnedOn++;
                turnedOnValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);
                turnedOnNames += string.IsNullOrEmpty(turnedOnNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName;
            }
            else
            {
                countTurnedOff++;
                turnedOffValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);
                // No level text is appended here, so window and door names are listed bare.
                turnedOffNames += string.IsNullOrEmpty(turnedOffNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName;
            }
        }

        // The device noun comes from the switch, so a window question with no open window is
        // answered in terms of "Fenster".
        actionResult = ReturnActionResultForSimpleAnswerTurnOnOffIntent(intentQuestion, sessionId, askedWhich, askedWhichNot, room, roomPrefix, countTurnedOff, countTurnedOn, deviceUtterance, areTurnedOnUtteracne, areTurnedOffUtterance);
        if (actionResult != null) { return actionResult; }

        var session = SessionCache.AddOrUpdateSession(sessionId);
        var sessionData = new AlexaSessionDataTurnedOnOffDevices { MasterValues = masterValueQueryResults, OnOffDevices = shutterDevices, TurnedOffDevices = turnedOnValues, TurnedOnDevices = turnedOffValues };
        session.SessionData = sessionData;

        return ReturnActionResultForDifferentiatedTurnOnOffIntent(intentQuestion, sessionData, askedWhich, askedWhichNot, room, roomPrefix,
            turnedOffNames, turnedOnNames, deviceUtterance, singleDeviceUtterance, followingUtterance, singleFollowingUtterance, areUtterance, singleAreUtterance, theseUtterance, singleTheseUtterance,
            askTurnOnUtterance, askTurnOffUtterance, areTurnedOnUtteracne, areTurnedOffUtterance, countTurnedOff, countTurnedOn, false);
    }

    /// <summary>
    /// Builds the socket answer. It reads several measurement datapoints alongside on/off, and for
    /// each socket in the non-matching group it speaks the level and current power after the name.
    /// </summary>
    private async Task<IActionResult> GetInformation_CustomInformationTurnedOnOff_Sockets(CustomInformationIntentQuestionEnum intentQuestion, bool askedWhich, bool askedWhichNot, string room, string roomPrefix, string scope, string sessionId, ResponseIntentEnum responseIntent, string responseSessionId, bool simulateOnly, AlexaRequestValues requestValues)
    {
        var actionResult = await ReturnActionResultOnYesNoIntentForTurnOnOffIntent(responseIntent, sessionId, responseSessionId, scope, "Steckdosen", "Steckdose", "Es wurden", "Es wurde", "eingeschaltet", "ausgeschaltet", room, roomPrefix, true, simulateOnly, requestValues);

        if (actionResult != null) { return actionResult; }

        LogInformation("Action          : Get state values of all socket devices");

        // All datapoints the socket answer may use are requested in one read; only the on/off
        // state and power are used below.
        var datapointNames = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.queryOnOffState, OperationDatapointNameEnum.queryEnergyCounter, OperationDatapointNameEnum.queryPower, OperationDatapointNameEnum.queryCurrent, OperationDatapointNameEnum.queryVoltage, OperationDatapointNameEnum.queryFrequency };
        // Only the on/off state is listed as required, so a socket lacking energy, power, current,
        // voltage or frequency values can still be answered about.
        var requiredDatapointNames = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.queryOnOffState };

        var socketDevices = Gateway.GetAlexaSocketDevices(scope, room);

        if (!socketDevices.Any())
        {
            SessionCache.RemoveSession(sessionId);
            return GetSpeechInformationResult(string.IsNullOrEmpty(room) ? "Es tut mir leid, aber ich habe kein Gerät vom Typ Steckdose gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen." : $"Es tut mir leid, aber ich habe kein Gerät vom Typ Steckdose {roomPrefix} {room} gefunden. Du kannst die Zuordnung der Gerätetypen zu den Gewerken deiner Homematic in der Konfiguration unter dem Menüpunkt Gewerke einstellen.");
        }

        var masterValueQueryResults = await Gateway.GetHomematicValues(socketDevices, datapointNames, requiredDatapointNames);

        LogInformation("Action          : Parsing values");

        var errorMasterValueQueryResult = masterValueQueryResults.FirstOrDefault(mv => mv.ErrorOccured);

        if (errorMasterValueQueryResult != null)
        {
            SessionCache.RemoveSession(sessionId);
            return GetInformationResult(false, errorMasterValueQueryResult.ErrorString);
        }

        int countTurnedOff = 0;
        int countTurnedOn = 0;
        string turnedOffNames = string.Empty;
        string turnedOnNames = string.Empty;

        var turnedOffValues = new List<AlexaSmartHomeDevice>();
        var turnedOnValues = new List<AlexaSmartHomeDevice>();

        foreach (var masterValueQueryResult in masterValueQueryResults)
        {
            // The first required datapoint is queryOnOffState, so this reads the same value the
            // other handlers read by name.
            var value = masterValueQueryResult.RequestedDatapointValues[requiredDatapointNames[0]];

            var queryOffValue = masterValueQueryResult.QueryOffStateValue;

            if (value.Equals(queryOffValue, StringComparison.OrdinalIgnoreCase))
            {
                countTurnedOn++;
                turnedOnValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);

                turnedOnNames += string.IsNullOrEmpty(turnedOnNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName;
            }
            else
            {
                countTurnedOff++;
                turnedOffValues.Add(masterValueQueryResult.AlexaSmartHomeDevice);

                // The on/off value is also read as a percent level; a non-empty result is spoken
                // as "eingestellt auf" with a percent unit.
                var levelPercent = value.HomematicDecimalValueStringToSpeakingString(isIntPercentValue: true);

                if (!string.IsNullOrEmpty(levelPercent))
                {
                    levelPercent = ", eingestellt auf <say-as interpret-as=\"unit\">" + levelPercent + "%</say-as>";
                }

                // Power is optional, so TryGetValue is used; when it is missing or converts to an
                // empty string, the name goes out without a power clause.
                if (masterValueQueryResult.RequestedDatapointValues.TryGetValue(OperationDatapointNameEnum.queryPower, out string power))
                {
                    var devicePower = power.HomematicDecimalValueStringToSpeakingString(isIntPercentValue: false);

                    if (!string.IsNullOrEmpty(devicePower))
                    {
                        // Appended after any level text. A level of "100" and a power of "12" give
                        // ", eingestellt auf ...100%..., aktueller Energieverbrauch ...12W..."
                        // after the socket's name.
                        levelPercent += ", aktueller Energieverbrauch <say-as interpret-as=\"unit\">" + devicePower + "W</say-as>";
                    }
                }

                turnedOffNames += string.IsNullOrEmpty(turnedOffNames) ? masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName + levelPercent : ", " + masterValueQueryResult.AlexaSmartHomeDevice.FriendlyName + levelPercent;
            }
        }

        actionResult = ReturnActionResultForSimpleAnswerTurnOnOffIntent(intentQuestion, sessionId, askedWhich, askedWhichNot, room, roomPrefix, countTurnedOff, countTurnedOn, "Steckdosen", "eingeschaltet", "ausgeschaltet");
        if (actionResult != null) { return actionResult; }

        var session = SessionCache.AddOrUpdateSession(sessionId);
        // The same crossed pairing as in the other handlers puts the matching-branch list into
        // TurnedOffDevices.
        var sessionData = new AlexaSessionDataTurnedOnOffDevices { MasterValues = masterValueQueryResults, OnOffDevices = socketDevices, TurnedOffDevices = turnedOnValues, TurnedOnDevices = turnedOffValues };
        session.SessionData = sessionData;

        return ReturnActionResultForDifferentiatedTurnOnOffIntent(intentQuestion, sessionData, askedWhich, askedWhichNot, room, roomPrefix,
            turnedOffNames, turnedOnNames, "Steckdosen", "Steckdose", "Die folgenden", "Die folgende", "sind", "ist",
            "diese", "diese", "einschalten", "ausschalten", "eingeschaltet", "ausgeschaltet",
            countTurnedOff, countTurnedOn, true);
    }
}
