/*
 * Builds the semantics block of a capability. Action mappings tie Alexa actions to a directive,
 * and state mappings tie Alexa states to a single value or a range. The static factories
 * ActionMapping.ActionToDirective, StateMapping.StateToValue and StateMapping.StateToRange each
 * build one entry, the For methods collect entries into lists, and AlexaSemantics.Include joins
 * both lists. Payloads and state mappings are held through interface or base types, and Json.NET
 * writes the fields of the runtime type, so the subclass that is chosen decides which JSON keys
 * appear.
 */
using System.Collections.Generic;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using Newtonsoft.Json;

namespace DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics
{
    public class ActionMapping
    {
        [JsonProperty("@type")]
        public string MappingType { get; set; }

        [JsonProperty("actions")]
        public List<string> Actions { get; set; }

        [JsonProperty("directive")]
        public ActionMappingDirective Directive { get; set; }

        /// <summary>
        /// Returns a new list holding the given mappings in argument order.
        /// </summary>
        public static List<ActionMapping> For(params ActionMapping[] mappings)
        {
            return new List<ActionMapping>(mappings);
        }

        /// <summary>
        /// The action enum name gets the prefix "Alexa.Actions.", so member X becomes
        /// "Alexa.Actions.X". The payload depends on the directive. SetMode uses mode, which may be
        /// null. SetRangeValue and AdjustRangeValue read rangeValue.Value, so a missing rangeValue
        /// throws InvalidOperationException; for example, AdjustRangeValue with -10 gives
        /// rangeValueDelta -10 and rangeValueDeltaDefault false. TurnOn and TurnOff take their name
        /// from the enum's ToString rather than AlexaApiValue() and carry no payload. Any other
        /// directive throws.
        /// </summary>
        public static ActionMapping ActionToDirective(DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.SemanticAction action,
            DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations.SemanticActionDirective directive, int? rangeValue = null, string mode = null)
        {
            return new ActionMapping
            {
                Actions = new List<string>{ $"Alexa.Actions.{action.ToString()}" },
                MappingType = "ActionsToDirective",
                Directive = directive == Enumerations.SemanticActionDirective.SetMode ?
                    new ActionMappingDirective
                    {
                        Name = directive.AlexaApiValue(),
                        Payload = new ActionMappingDirectiveSetModePayload
                        {
                            Mode = mode
                        }
                    } :
                    directive == Enumerations.SemanticActionDirective.SetRangeValue ?
                    new ActionMappingDirective
                    {
                        Name = directive.AlexaApiValue(),
                        Payload = new ActionMappingDirectiveSetRangeValuePayload
                        {
                            RangeValue = rangeValue.Value
                        }
                    } :
                    directive == Enumerations.SemanticActionDirective.AdjustRangeValue ?
                    new ActionMappingDirective
                    {
                        Name = directive.AlexaApiValue(),
                        Payload = new ActionMappingDirectiveAdjustRangeValuePayload
                        {
                            RangeValueDelta = rangeValue.Value,
                            RangeValueDeltaDefault = false
                        }
                    } :
                    directive == Enumerations.SemanticActionDirective.TurnOn ||
                    directive == Enumerations.SemanticActionDirective.TurnOff ? new ActionMappingDirective
                    {
                        Name = $"{directive.ToString()}"
                    } :
                    throw new System.InvalidOperationException($"Unhandled action directive: '{directive.ToString()}'")
            };
        }
    }

    /// <summary>
    /// Payload is null for TurnOn and TurnOff, and otherwise holds one of the three payload classes
    /// below.
    /// </summary>
    public class ActionMappingDirective
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("payload")]
        public ISemanticActionMappingDirectivePayload Payload { get; set; }
    }

    /// <summary>
    /// ActionToDirective always sets RangeValueDeltaDefault to false, so the given delta is the one
    /// used.
    /// </summary>
    public class ActionMappingDirectiveAdjustRangeValuePayload : ISemanticActionMappingDirectivePayload
    {
        [JsonProperty("rangeValueDelta")]
        public int RangeValueDelta { get; set; }

        [JsonProperty("rangeValueDeltaDefault")]
        public bool RangeValueDeltaDefault { get; set; }
    }

    public class ActionMappingDirectiveSetRangeValuePayload : ISemanticActionMappingDirectivePayload
    {
        [JsonProperty("rangeValue")]
        public int RangeValue { get; set; }
    }

    public class ActionMappingDirectiveSetModePayload : ISemanticActionMappingDirectivePayload
    {
        [JsonProperty("mode")]
        public string Mode { get; set; }
    }


    public class AlexaSemantics
    {
        [JsonProperty("actionMappings")]
        public List<ActionMapping> ActionMappings { get; set; }

        [JsonProperty("stateMappings")]
        public List<ISemanticStateMapping> StateMappings { get; set; }

        /// <summary>
        /// Either list can be omitted, and it is then left null. Whether a null list shows up in
        /// the JSON depends on the serializer settings of the caller.
        /// </summary>
        public static AlexaSemantics Include(List<ISemanticStateMapping> stateMappings = null,
            List<ActionMapping> actionMappings = null)
        {
            return new AlexaSemantics
            {
                StateMappings = stateMappings,
                ActionMappings = actionMappings
            };
        }
    }

    public class StateMapping : ISemanticStateMapping
    {
        [JsonProperty("@type")]
        public string MappingType { get; set; }

        [JsonProperty("states")]
        public List<string> States { get; set; }

        public static List<ISemanticStateMapping> For(params ISemanticStateMapping[] mappings)
        {
            return new List<ISemanticStateMapping>(mappings);
        }

        public static ISemanticStateMapping StateToValue(Enumerations.SemanticState alexaState, int value)
        {
            return new StateMappingToIntValue
            {
                MappingType = "StatesToValue",
                States = new List<string>
                {
                    $"Alexa.States.{alexaState.ToString()}"
                },
                MappingValue = value
            };
        }

        /// <summary>
        /// Gives the same shape as the int overload, but "value" is written as a JSON string.
        /// </summary>
        public static ISemanticStateMapping StateToValue(Enumerations.SemanticState alexaState, string value)
        {
            return new StateMappingToStringValue
            {
                MappingType = "StatesToValue",
                States = new List<string>
                {
                    $"Alexa.States.{alexaState.ToString()}"
                },
                MappingValue = value
            };
        }

        /// <summary>
        /// Uses the range 1 to 100 unless told otherwise. Nothing checks that min is at most max.
        /// </summary>
        public static ISemanticStateMapping StateToRange(Enumerations.SemanticState alexaState, int min = 1, int max = 100)
        {
            return new StateMappingToRange
            {
                MappingType = "StatesToRange",
                States = new List<string>
                {
                    $"Alexa.States.{alexaState.ToString()}"
                },
                MappingRange = new StateMappingRange
                {
                    MinimumValue = min,
                    MaximumValue = max
                }
            };
        }
    }

    public class StateMappingRange
    {
        [JsonProperty("minimumValue")]
        public int MinimumValue { get; set; }

        [JsonProperty("maximumValue")]
        public int MaximumValue { get; set; }
    }

    public class StateMappingToRange : StateMapping
    {
        [JsonProperty("range")]
        public StateMappingRange MappingRange { get; set; }
    }

    /// <summary>
    /// This class and the string variant both use the key "value". Only the JSON type of that value
    /// differs.
    /// </summary>
    public class StateMappingToIntValue : StateMapping
    {
        [JsonProperty("value")]
        public int MappingValue { get; set; }
    }

    public class StateMappingToStringValue : StateMapping
    {
        [JsonProperty("value")]
        public string MappingValue { get; set; }
    }
}
