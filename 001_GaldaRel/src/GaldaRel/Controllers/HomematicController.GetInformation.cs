/*
 * Answers Homematic information requests. Encrypted speech queries arrive at GetSpeechInformation
 * and are routed by their InformationRequest text to handlers that run a CCU program, read room
 * temperatures or build custom information. GetInformation (encrypted) and GetInformationV2 (plain
 * JSON over HTTPS) share GetInformationInternal, which knows only the ValidScopes query. The
 * system variable handler fetches a value from the gateway, can map it through pipe-separated
 * value=text rules, and can reformat it as SSML through a $Value: token before putting it into the
 * sentence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using GaldaRel.Controllers.Base;
using GaldaRel.Enums;
using GaldaRel.Exceptions;
using GaldaRel.Homematic.Api;
using GaldaRel.Homematic.Entities;
using GaldaRel.HttpFilter;
using GaldaRel.Models;
using GaldaRel.Models.Controller;
using GaldaRel.XmlRpc;
using DALDANEX.Amazon.Alexa.Models.Events;
using DALDANEX.Encryption;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
namespace GaldaRel.Controllers;

public partial class HomematicController : BaseController
{
    [HttpPost]
    [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(GetInformationRequestModeModel), RequestGatewayMode.Required)]
    public async Task<IActionResult> GetSpeechInformation([FromBody] EncryptedTransferObject transferObject)
    {
        // The model is taken from GetModel after the filter has run; the transferObject parameter
        // itself is not read.
        var model = GetModel<GetInformationRequestModeModel>();

        LogInformation("Contoller Action: Homematic/GetSpeechInformation");
        LogInformation($"Information Mode: {model.InformationRequest}");

        //models are set by ModelBinder and the ActionFilters

        EncryptModelResult();

        // Matching is exact and case-sensitive; both temperature requests share one handler.
        switch (model.InformationRequest)
        {
            case "CustomInformation":
                return await GetInformation_CustomInformation(model, AlexaRequestValues.V2());
            case "ExecuteProgram":
                return await GetInformation_ExecuteProgram(model);
            case "RoomTemperature":
            case "RoomTemperatureSetting":
                return await GetInformation_RoomTemperature(model);

        }

        // Unknown requests are logged as errors and answered with a failed result and a German
        // did-not-understand sentence rather than an HTTP error.
        LogCurrentRequestAsError($"Invalid GetSpeechInformation command received. Command '{model.InformationRequest}' is unknown", "The requested GetSpeechInformation command is invalid");
        return GetInformationResult(false, "Die angeforderte Information kann leider nicht ermittelt werden. Die Frage wurde nicht verstanden.");
    }

    private async Task<IActionResult> GetInformationInternal(GetInformationRequestModeModel model)
    {
        // Keeps the method asynchronous so both endpoints can await it, even though no branch here
        // awaits anything.
        await Task.CompletedTask;

        switch (model.InformationRequest)
        {
            case "ValidScopes":
                return GetInformation_ValidScopes();

        }

        LogCurrentRequestAsError($"Invalid GetInformation command received. Command '{model.InformationRequest}' is unknown", "The requested GetInformation command is invalid");
        // Any request other than ValidScopes yields an Alexa driver internal error built with
        // version-2 request values, meaning no header or endpoint.
        return Content(AlexaConnectedHomeResult.DriverInternalError(AlexaRequestValues.V2()));

    }

    [HttpPost("v2/GetInformation")]
    [RequireHttps]
    public async Task<IActionResult> GetInformationV2([Required][FromBody] GetInformationRequestModeModel model)
    {
        return await GetInformationInternal(model);
    }

    [HttpPost]
    [HConnectServiceFilter(typeof(EncryptedTransferObjectActionFilter), typeof(GetInformationRequestModeModel), RequestGatewayMode.Required)]
    public async Task<IActionResult> GetInformation([FromBody] EncryptedTransferObject transferObject)
    {
        var model = GetModel<GetInformationRequestModeModel>();

        Logger.LogInformation("GetInformation requested. InformationMode: '{ModelInformationRequest}'", model.InformationRequest);

        EncryptModelResult();

        return await GetInformationInternal(model);
    }


    /// <summary>
    /// Outcome of a system command; Success is derived only from ExitCode being zero.
    /// </summary>
    private class ExecuteSystemCommandResult<TResult>
    {
        public bool Success
        {
            get
            {
                return ExitCode == 0;
            }

        }

        public int ExitCode { get; private init; }

        public string? StandardOutput { get; private init; }

        public string? ErrorOutput { get; private init; }

        public string? Failure { get; private init; }

        public TResult? Result { get; private init; }

        /// <summary>
        /// ExitCode keeps its default of 0, so a result built here always reports Success.
        /// </summary>
        public static ExecuteSystemCommandResult<TResult> AsSuccess(TResult result, string output = "", string error = "")
        {
            return new ExecuteSystemCommandResult<TResult>
            {
                Result = result,
                StandardOutput = output,
                ErrorOutput = error
            };
        }

        /// <summary>
        /// An exit code of 0 is replaced by 5 so a failure never reads as Success; other codes pass
        /// through unchanged, for example 2 stays 2.
        /// </summary>
        public static ExecuteSystemCommandResult<TResult> AsFailure(int exitCode, string stdOutput = "", string stdError = "", string failure = "")
        {
            return new ExecuteSystemCommandResult<TResult>
            {
                ExitCode = (exitCode == 0) ? 5 : exitCode,    // if exitCode is 0 change it to 5
                StandardOutput = stdOutput,
                ErrorOutput = stdError,
                Failure = failure
            };
        }
    }

    private async Task<IActionResult> GetInformation_ExecuteProgram(GetInformationRequestModeModel model)
    {
        //validation of input
        var program = Gateway?.ProgramList?.HomematicPrograms?.FirstOrDefault(ple => ple.Name.Equals(model.Program));
        // The program name must match exactly (ordinal, case-sensitive). A missing gateway or
        // program list also ends here with the not-found sentence.
        if (program is null)
        {
            return GetSpeechInformationResult("Es tut mir leid, aber ich habe kein Programm mit diesem Namen gefunden.");
        }

        try
        {
            // With SimulateOnly set, the gateway call is skipped and success is reported;
            // otherwise the gateway's boolean result picks the sentence.
            var executeSuccess = (model.SimulateOnly) || (await Gateway.ExecuteProgram(program.Id));
            return executeSuccess
                ? GetSpeechInformationResult("Das Programm wurde ausgeführt.")
                : GetSpeechInformationResult("Es tut mir leid, aber das Programm konnte leider nicht ausgeführt werden.");
        }
        catch (Exception ex)
        {
            // Gateway exceptions go to the shared exception handler instead of producing a speech
            // answer.
            return HandleGetHomematicValuesException(ex);
        }
    }

    /// <summary>
    /// Example: value "21,5" with parameter "Es sind $Value:DEC:,:° im Raum" speaks
    /// "&lt;speak&gt;Es sind &lt;say-as interpret-as="unit"&gt;21.5°&lt;/say-as&gt; im
    /// Raum&lt;/speak&gt;" and marks the answer as SSML.
    /// </summary>
    private async Task<IActionResult> GetInformation_SystemvariableContent(int variableId, string additionalUtteranceParameter)
    {
        // A fresh model holds only the utterance parameter, so the steps below can rewrite it in
        // place.
        var model = new GetInformationRequestModeModel { AdditionalUtteranceParameter = additionalUtteranceParameter };

        // Message aus Variable holen über LAteinit und IDs
        var systemVariable = Gateway.GetSystemvariable(variableId);
        // The variable must be known in the gateway's local list before its value is requested
        // from the CCU.
        if (systemVariable is null)
        {
            return GetSpeechInformationResult($"Es tut mir leid, aber ich konnte die Systemvariable mit der ID {variableId} nicht in deiner Homematic Zentrale finden. Bitte überprüfe deine Konfiguration.");
        }

        Systemvariable systemVariableValue;
        try
        {
            var apiSystemVariableValue = await Gateway.GetHomematicSystemvariableValue(variableId.ToString());
            // The reply is keyed by the variable id as a string; a null or empty reply, or one
            // without that key, gets the connection hint.
            if (apiSystemVariableValue is null || (!apiSystemVariableValue.Any()) || (!apiSystemVariableValue.ContainsKey(variableId.ToString())))
            {
                return GetSpeechInformationResult($"Es tut mir leid, aber der Wert der Systemvariable mit der ID {variableId} konnte nicht ermittelt werden. Bitte prüfe die Verbindung deiner Homematic Zentrale.");
            }

            systemVariableValue = apiSystemVariableValue[variableId.ToString()];
        }
        catch (Exception)
        {
            // Any exception during the value request is caught and answered with a hint to check
            // the connection and retry.
            return GetSpeechInformationResult($"Es tut mir leid, aber der Wert der Systemvariable mit der ID {variableId} konnte nicht ermittelt werden. Bei der Anfrage an deine Homematic-Zentrale ist ein Fehler aufgetreten. Bitte prüfe die Verbindung deiner Homematic Zentrale und versuche es erneut.");
        }

        var informationValue = systemVariableValue.Value;

        // Check if informationValue is fixed by parameter
        // command b = Batterien|Alarm=alarmTranslation
        if ((!string.IsNullOrEmpty(model.AdditionalUtteranceParameter)) && model.AdditionalUtteranceParameter.Contains("|"))
        {
            // Rules look like "true=Alarm aktiv|false=Kein Alarm". The first rule whose left side
            // equals the value case-insensitively, or is ALL, replaces the whole parameter with
            // its right side. Rules without "=" are skipped, text after a second "=" in a rule is
            // dropped, and a parameter without "|" is not treated as rules at all.
            var conditions = model.AdditionalUtteranceParameter.Split('|');
            foreach (var condition in conditions)
            {
                if (condition.Contains("=", StringComparison.OrdinalIgnoreCase))
                {
                    var conditionParts = condition.Split('=');
                    var conditionInformationValue = conditionParts[0];
                    var conditionInformationTranslation = conditionParts[1];

                    if (conditionInformationValue.Equals(informationValue, StringComparison.OrdinalIgnoreCase) || (conditionInformationValue.Equals("ALL", StringComparison.OrdinalIgnoreCase)))
                    {
                        model.AdditionalUtteranceParameter = conditionInformationTranslation;
                        // An ALL rule keeps the actual value; a specific rule sets the value to
                        // the rule's own left side, which can differ from the original only in
                        // letter case.
                        informationValue = conditionInformationValue.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? informationValue : conditionInformationValue;
                        break;
                    }
                }
            }
        }

        //Check if a regex is necessary to modify the use sentence
        var ssmlUsed = false;
        if ((!string.IsNullOrEmpty(model.AdditionalUtteranceParameter)) && (model.AdditionalUtteranceParameter.Contains("$Value:", StringComparison.OrdinalIgnoreCase)))
        {
            var startIndex = model.AdditionalUtteranceParameter.IndexOf("$Value:", StringComparison.OrdinalIgnoreCase);
            if (startIndex >= 0)
            {
                //the lenght of the pattern "$Value:"
                startIndex += 7;
                // The token runs from "$Value:" to the next space or the end of the text. For
                // example, "$Value:DEC:,:°" gives a search string of "$Value:DEC:,:°" and a
                // parameter of "DEC:,:°".
                var length = 0;
                for (int index = startIndex; index < model.AdditionalUtteranceParameter.Length; index++)
                {
                    if (model.AdditionalUtteranceParameter[index] == ' ')
                    {
                        break;
                    }
                    length++;
                }

                var search = model.AdditionalUtteranceParameter.Substring(startIndex - 7, length + 7);

                var parameter = model.AdditionalUtteranceParameter.Substring(startIndex, length);

                // RegEx|Unit
                var parameters = parameter.Split(':');
                // Splitting on ':' gives the format, a separator to replace and a unit, so
                // "DEC:,:°" yields DEC, "," and "°"; neither the separator nor the unit can
                // contain ':' or a space.
                var regEx = parameters[0];
                var regExUnit = string.Empty;
                var unit = string.Empty;
                if (parameters.Length > 1)
                {
                    //1. Parameter
                    regExUnit = parameters[1];
                }
                if (parameters.Length > 2)
                {
                    //2. Parameter
                    unit = parameters[2];
                }

                string modifide;
                // The format name is compared in upper case, so "dec" and "DEC" both match.
                switch (regEx.ToUpper())
                {
                    case "INT":

                        //Formate für die Temperatur

                        modifide = string.Empty;
                        // INT keeps only the leading digits, so "21,5" becomes "21"; a value that
                        // starts with a non-digit gives an empty number.
                        for (var i = 0; i < (informationValue?.Length ?? 0); i++)
                        {
                            //Stop at the first character that is not a number
                            if (!char.IsNumber(informationValue[i]))
                            {
                                break;
                            }

                            modifide += informationValue.Substring(i, 1);
                        }

                        modifide = $"<say-as interpret-as=\"unit\">{modifide}{unit}</say-as>";

                        ssmlUsed = true;
                        // The whole token is shortened back to $Value and the sentence is wrapped
                        // in speak tags, so the final replacement inserts the SSML fragment.
                        model.AdditionalUtteranceParameter = $"<speak>{model.AdditionalUtteranceParameter.Replace(search, "$Value", StringComparison.OrdinalIgnoreCase)}</speak>";
                        break;
                    // DEC replaces the given separator with a dot, so "21,5" with "," becomes
                    // "21.5"; without a separator the value is used as it is.
                    case "DEC":

                        //Formate für die Temperatur
                        modifide = (string.IsNullOrEmpty(regExUnit) ? informationValue : informationValue?.Replace(regExUnit, ".")) ?? "";

                        modifide = $"<say-as interpret-as=\"unit\">{modifide}{unit}</say-as>";

                        ssmlUsed = true;
                        // Same rewrite as in the INT case.
                        model.AdditionalUtteranceParameter = $"<speak>{model.AdditionalUtteranceParameter.Replace(search, "$Value", StringComparison.OrdinalIgnoreCase)}</speak>";
                        break;
                    // For any other format the value stays unchanged and the token is not
                    // rewritten, so the final replacement matches only the $Value prefix and
                    // leaves the rest of the token in the sentence.
                    default:
                        modifide = informationValue;
                        break;
                }
                informationValue = modifide;
            }
        }

        // Without a parameter the bare value is spoken; otherwise every $Value, matched
        // case-insensitively, is replaced by the value, and ssmlUsed is passed along to mark the
        // text as SSML.
        return GetSpeechInformationResult(string.IsNullOrEmpty(model.AdditionalUtteranceParameter) ?
                                          informationValue :
                                          model.AdditionalUtteranceParameter.Replace("$Value", informationValue, StringComparison.OrdinalIgnoreCase), ssmlUsed);
    }
}
