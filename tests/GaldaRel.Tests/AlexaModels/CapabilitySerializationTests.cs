/*
 * Checks the JSON that Newtonsoft.Json produces for Alexa discovery capabilities built with
 * CapabilityFactory and its fluent With/For/Include calls. Each test builds the capabilities in
 * code, serializes them and compares the result structurally with a literal v3 discovery shape.
 * Because the comparison is structural, key order and whitespace in the expected text do not
 * matter. The first test covers the default capabilities plus two interfaces under default
 * serializer settings. The second covers a RangeController that carries configuration, friendly
 * names, semantics and an instance name, serialized with null values dropped.
 */
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Configurations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GaldaRel.Tests.AlexaModels;

public class CapabilitySerializationTests
{
    /// <summary>
    /// Parses both texts and compares them with JToken.DeepEquals, so key order and formatting are
    /// ignored but values and array order count. On a mismatch the actual JSON becomes the
    /// assertion message.
    /// </summary>
    private static void AssertJsonEqual(string expected, string actual) =>
        Assert.True(JToken.DeepEquals(JToken.Parse(expected), JToken.Parse(actual)), actual);

    [Fact]
    public void FactoryCapabilities_SerializeToV3Shape_WithoutNullInstanceAndConfiguration()
    {
        // Include appends the listed capabilities after those of DefaultCapabilities, which is why
        // the expected array starts with the bare "Alexa" interface entry. Null is passed as
        // configuration and no instance is set.
        var capabilities = CapabilityFactory.DefaultCapabilities().Include(
            CapabilityFactory.Capability(AlexaSmartHomeInterface.PowerControllerInterface, null, true, true, AlexaInterfaceCapabilityName.Power),
            CapabilityFactory.Capability(AlexaSmartHomeInterface.DoorbellEventSource, null, true, false));

        // Default settings are used here, so the absent instance and configuration keys must come
        // from the models themselves and not from NullValueHandling. The doorbell entry, built
        // without a capability name, is expected with proactivelyReported at top level and no
        // properties block.
        AssertJsonEqual("""
            [{"type":"AlexaInterface","interface":"Alexa","version":"3"},
             {"type":"AlexaInterface","interface":"Alexa.PowerController","version":"3",
              "properties":{"supported":[{"name":"powerState"}],"proactivelyReported":true,"retrievable":true}},
             {"type":"AlexaInterface","interface":"Alexa.DoorbellEventSource","version":"3","proactivelyReported":true}]
            """, JsonConvert.SerializeObject(capabilities));
    }

    [Fact]
    public void RangeControllerWithConfigurationAndSemantics_SerializesAsDiscoveryShowsIt()
    {
        // With both flags true and the name rangeAction, the expected output has
        // properties.supported [{name: rangeValue}] with proactivelyReported and retrievable true.
        // The device configuration object appears under configuration.
        var capability = CapabilityFactory.Capability(AlexaSmartHomeInterface.RangeController, new RangeControllerDeviceConfiguration
            {
                UnitOfMeasure = "Alexa.Unit.Percent",
                SupportedRange = new RangeControllerSupportedRange { MaximumValue = 100, MinimumValue = 0, Precision = 1 }
            }, true, true, AlexaInterfaceCapabilityName.rangeAction)
            .WithResources(CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For(GlobalAsset.AlexaSetting_Opening), FriendlyName.For("de-DE", "Rollladen"))))
            .WithSemantics(AlexaSemantics.Include(
                StateMapping.For(StateMapping.StateToValue(SemanticState.Closed, 0), StateMapping.StateToRange(SemanticState.Open)),
                ActionMapping.For(ActionMapping.ActionToDirective(SemanticAction.Lower, SemanticActionDirective.AdjustValue, -10))))
            .ForInstance("Blind.Lift");

        // NullValueHandling.Ignore drops members left null, so the expected text lists only the
        // keys that were given values.
        var json = JsonConvert.SerializeObject(capability, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        // Worked mapping: Closed with 0 becomes StatesToValue [Alexa.States.Closed] with value 0.
        // Open without an explicit range is expected as StatesToRange 1..100. Lower with
        // AdjustValue and -10 becomes the AdjustRangeValue directive with rangeValueDelta -10 and
        // rangeValueDeltaDefault false. The asset friendly name becomes assetId
        // Alexa.Setting.Opening, and the text name keeps its locale.
        AssertJsonEqual("""
            {"type":"AlexaInterface","interface":"Alexa.RangeController","version":"3","instance":"Blind.Lift",
             "capabilityResources":{"friendlyNames":[{"@type":"asset","value":{"assetId":"Alexa.Setting.Opening"}},
                                                     {"@type":"text","value":{"text":"Rollladen","locale":"de-DE"}}]},
             "properties":{"supported":[{"name":"rangeValue"}],"proactivelyReported":true,"retrievable":true},
             "configuration":{"supportedRange":{"minimumValue":0,"maximumValue":100,"precision":1},"unitOfMeasure":"Alexa.Unit.Percent"},
             "semantics":{"actionMappings":[{"@type":"ActionsToDirective","actions":["Alexa.Actions.Lower"],
                                             "directive":{"name":"AdjustRangeValue","payload":{"rangeValueDelta":-10,"rangeValueDeltaDefault":false}}}],
                          "stateMappings":[{"@type":"StatesToValue","states":["Alexa.States.Closed"],"value":0},
                                           {"@type":"StatesToRange","states":["Alexa.States.Open"],"range":{"minimumValue":1,"maximumValue":100}}]}}
            """, json);
    }
}
