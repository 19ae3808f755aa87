/*
 * Checks two mappings of the Alexa models against fixed cases: each event cause type to its cause
 * string, and a lowering blind action with each directive kind to its serialized directive.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;
using DALDANEX.Amazon.Alexa.Models.Extensions;
using GaldaRel.Models.Controller;
using Newtonsoft.Json;
using Xunit;

namespace GaldaRel.Tests.AlexaModels;

public class AlexaModelMappingTests
{
    /// <summary>
    /// Some causes share a string: DeviceInteraction expects VOICE_INTERACTION and
    /// UserInitiatedDeletion expects APP_INTERACTION.
    /// </summary>
    [Theory]
    [InlineData(AlexaEventCauseType.None, "UNDEFINED")]
    [InlineData(AlexaEventCauseType.PhysicalInteraction, "PHYSICAL_INTERACTION")]
    [InlineData(AlexaEventCauseType.AppInteraction, "APP_INTERACTION")]
    [InlineData(AlexaEventCauseType.PeriodicPoll, "PERIODIC_POLL")]
    [InlineData(AlexaEventCauseType.RuleTrigger, "RULE_TRIGGER")]
    [InlineData(AlexaEventCauseType.VoiceInteraction, "VOICE_INTERACTION")]
    [InlineData(AlexaEventCauseType.DeviceInteraction, "VOICE_INTERACTION")]
    [InlineData(AlexaEventCauseType.UserInitiatedDeletion, "APP_INTERACTION")]
    public void ToEventCauseString_MapsEveryCause(AlexaEventCauseType cause, string expected)
    {
        Assert.Equal(expected, cause.ToEventCauseString());
    }

    /// <summary>
    /// Select carries only the mode, while SetValue and AdjustValue carry only the range value; for
    /// example, AdjustValue with 20 expects rangeValueDelta 20 and rangeValueDeltaDefault false.
    /// </summary>
    [Theory]
    [InlineData(SemanticActionDirective.Select, null, "Position.Down", """{"name":"SetMode","payload":{"mode":"Position.Down"}}""")]
    [InlineData(SemanticActionDirective.SetValue, -100, null, """{"name":"SetRangeValue","payload":{"rangeValue":-100}}""")]
    [InlineData(SemanticActionDirective.AdjustValue, 20, null, """{"name":"AdjustRangeValue","payload":{"rangeValueDelta":20,"rangeValueDeltaDefault":false}}""")]
    public void ActionToDirective_MapsBlindDirectives(SemanticActionDirective directive, int? rangeValue, string mode, string expected)
    {
        var mapping = ActionMapping.ActionToDirective(SemanticAction.Lower, directive, rangeValue, mode);

        // The whole JSON text is compared, so property names, their order and any properties left
        // out all matter.
        Assert.Equal(expected, JsonConvert.SerializeObject(mapping.Directive));
    }
}
