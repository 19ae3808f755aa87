/*
 * Builds the operatable channels for a blind device. Each Blind or ClimateControl channel becomes
 * one main channel. It exposes the lift as a range, open/closed as a mode and an opening toggle,
 * and maps all of its actions to the channel's Level datapoint. The louvre configuration decides
 * whether Lower and Raise set a fixed percentage or adjust by a step. A slat channel is attached
 * to the main channel's ConnectedChannels when the channel has slat datapoints, or when the debug
 * setting forces it. The device-wide low-battery datapoint is shared state across the loop and is
 * given to the first channel only.
 */
using GaldaRel.ClientConfiguration.Enumerations;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Homematic.Enums;
using GaldaRel.Models;
using GaldaRel.Models.Configuration;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Capabilities;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Enumerations;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.FriendlyNames;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Interfaces;
using DALDANEX.Amazon.Alexa.Models.AlexaScheme.Semantics;

namespace GaldaRel.Homematic.Entities.Attributes;

/// <summary>
/// Implementation of WindowBlind as a <see cref="HomematicPropertyAttribute"/>
/// </summary>
public partial class WindowBlindAttribute
{
    /// <summary>
    /// Erzeugt den <see cref="OperatableChannel"/> für den Rollladenkanal <i>Rollladen.</i>.
    /// </summary>
    /// <param name="deviceChannel">Der Rollladenkanal des aktuell verarbeiteten Devices.</param>
    /// <returns>Ein <see cref="OperatableChannel"/>.</returns>
    private OperatableChannel OperatableBlindControlChannel(Channel deviceChannel, HConnectClientConfiguration config)
    {
        // LouvreConfiguration Percents
        var lowerPercent = config.LouvreConfiguration.LowerPercentageValue;
        var raisePercent = config.LouvreConfiguration.RaisePercentageValue;

        // LouvreConfiguration Lowermode "setValue" or "diff"
        var lowerAction = config.LouvreConfiguration.DeviceActionOnLower == LouvreDeviceAction.SETVALUE;

        // Only the AdjustValue directive uses this step, so it matters when the lower mode is not
        // SETVALUE. NONE gives -100, DIFF negates the configured percent (20 gives -20), and any
        // other mode gives -1.
        int lowerValue = config.LouvreConfiguration.DeviceActionOnLower switch
        {
            LouvreDeviceAction.NONE => -100,
            LouvreDeviceAction.DIFF => -1 * lowerPercent.Value,
            _ => -1
        };

        // LouvreConfiguration Raisemode "setValue" or "diff"
        var raiseAction = config.LouvreConfiguration.DeviceActionOnRaise == LouvreDeviceAction.SETVALUE;

        // Mirrors the lower step with positive values: NONE gives 100, DIFF gives the configured
        // percent (15 gives 15), and any other mode gives 1.
        int raiseValue = config.LouvreConfiguration.DeviceActionOnRaise switch
        {
            LouvreDeviceAction.NONE => 100,
            LouvreDeviceAction.DIFF => raisePercent.Value,
            _ => 1
        };

        //ModeController Stuff
        var semanticStateMappings = StateMapping.For(
                    StateMapping.StateToValue(SemanticState.Closed, "Position.Down"),
                    StateMapping.StateToValue(SemanticState.Open, "Position.Up")
                );

        // Close and Open select the mode values "Position.Down" and "Position.Up", which ModeValue
        // in WindowBlindAttribute turns into the level strings "0" and "1".
        var semanticActionMappings = ActionMapping.For(
                        ActionMapping.ActionToDirective(SemanticAction.Close, SemanticActionDirective.Select, null, "Position.Down"),
                        ActionMapping.ActionToDirective(SemanticAction.Open, SemanticActionDirective.Select, null, "Position.Up")
                );

        // These semantics are attached to the ModeController instance "Blinds.Position" below.
        var semantics = AlexaSemantics.Include(semanticStateMappings, semanticActionMappings);

        // The range semantics carry action mappings only, with no state mappings. In SETVALUE mode
        // Lower and Raise set the configured percent. Otherwise they adjust by lowerValue or
        // raiseValue, so DIFF with a lower percent of 20 becomes AdjustValue -20.
        var devSemantics = AlexaSemantics.Include(null!,
            ActionMapping.For(
                    lowerAction ? ActionMapping.ActionToDirective(SemanticAction.Lower, SemanticActionDirective.SetValue, lowerPercent.Value) :
                                    ActionMapping.ActionToDirective(SemanticAction.Lower, SemanticActionDirective.AdjustValue, lowerValue),
                    raiseAction ? ActionMapping.ActionToDirective(SemanticAction.Raise, SemanticActionDirective.SetValue, raisePercent.Value) :
                                    ActionMapping.ActionToDirective(SemanticAction.Raise, SemanticActionDirective.AdjustValue, raiseValue)

                )
        );

        // The lift range gets the global opening/closing name, the mode gets "Status" and the
        // toggle gets "Geöffnet".
        var resources = CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For(GlobalAsset.AlexaSetting_OpeningClosing)));
        var ResourcesOpenClose = CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For("de-DE", "Status")));
        var ResourcesOpen = CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For("de-DE", "Geöffnet")));

        // Identity and grouping are copied from the device channel, and ApplianceId becomes empty
        // when Address is null. The operation map starts empty; GetOperatableChannels fills it
        // afterwards. The three instance names registered here are the ones GetCapabilities,
        // ToggleValue and the report properties in WindowBlindAttribute look up.
        var blindOperatableChannel = new OperatableChannel
        {
            IgnoreChannel = deviceChannel.IgnoreChannel,
            ChannelIseId = deviceChannel.IseId,
            Device = deviceChannel.Device,

            ApplianceId = deviceChannel.Address?.CleanApplianceId() ?? "",
            FriendlyName = deviceChannel.Name,
            FriendlyDescription = "Gerät: " + deviceChannel.Name,

            Actions = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.turnOn, OperationDatapointNameEnum.turnOff, OperationDatapointNameEnum.setPercentage, OperationDatapointNameEnum.incrementPercentage,
                        OperationDatapointNameEnum.decrementPercentage, OperationDatapointNameEnum.setRange, OperationDatapointNameEnum.incrementRange, OperationDatapointNameEnum.decrementRange, OperationDatapointNameEnum.setMode, OperationDatapointNameEnum.toggle },

            OperationDatapointIseIds = new(),

            Scopes = deviceChannel.Scopes,
            Rooms = deviceChannel.Rooms,
            Trades = deviceChannel.Trades,
            CustomCommandSequences = deviceChannel.CustomCommandSequences
        }.WithPropertiesFor(AlexaSmartHomeInterface.RangeController, "Blind.Lift", devSemantics, resources)
        .WithPropertiesFor(AlexaSmartHomeInterface.ModeController, "Blinds.Position", semantics, ResourcesOpenClose)
        .WithPropertiesFor(AlexaSmartHomeInterface.ToggleController, "Obvezo.Setting.Opening", null, ResourcesOpen)
        .AsConnectedChannel(100, "LOWER=1.01,RAISE=1.01,OTHERS=1.01");

        return blindOperatableChannel;
    }

    /// <summary>
    /// Erzeugt für alle Rollladenkanäle des Devices <see cref="OperatableChannel"/> und gibt diese zurück.
    /// </summary>
    /// <param name="deviceChannels">Das <see cref="Channel"/>-Array des aktuell verarbeiteten Devices.</param>
    /// <returns>Liste der konfigurierten <see cref="OperatableChannel"/>.</returns>
    public override List<OperatableChannel> GetOperatableChannels(List<Channel> deviceChannels, HConnectClientConfiguration config)
    {
        // The result holds main blind channels only. Slat channels are reachable only through each
        // main channel's ConnectedChannels.
        var operatableChannels = new List<OperatableChannel>();
        // The low-battery datapoint is searched across every channel of the device, not only blind
        // ones. The first match wins, and 0 means none was found.
        var lowBatDatapoint = deviceChannels.SelectMany(dc => dc.Datapoints).FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.LowBattery);
        var lowBatIseId = lowBatDatapoint?.IseId ?? 0;

        // Every Blind or ClimateControl channel yields exactly one main channel.
        var blindControlChannels = BlindControlChannels(deviceChannels);
        blindControlChannels.ForEach(deviceChannel =>
        {
            var blindOperatableChannel = OperatableBlindControlChannel(deviceChannel, config);

            // Without a Level datapoint the channel keeps its declared Actions but gets no
            // datapoint ids for them.
            var levelDp = deviceChannel.Datapoints.FirstOrDefault(dp => dp.Type == DeviceChannelDatapointType.Level);
            if (levelDp != null)
            {
                var levelIseId = levelDp.IseId;
                // All ten declared actions plus queryOnOffState point at the same Level datapoint,
                // so on/off, percent, range, mode and toggle all write that one level.
                blindOperatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.turnOn, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.turnOff, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.setPercentage, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.incrementPercentage, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.decrementPercentage, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.setRange, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.incrementRange, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.decrementRange, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.setMode, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.toggle, levelIseId)
                .AddOperationDatapoint(OperationDatapointNameEnum.queryOnOffState, levelIseId);
            }

            //Adding LowBat as a new datapoint to the device
            if (lowBatIseId != 0)
            {
                // Only the first blind channel processed gets queryLowbat. Resetting the id to 0
                // on the next line stops the device-wide datapoint from being attached to every
                // further channel.
                blindOperatableChannel.OperationDatapointIseIds.Add(OperationDatapointNameEnum.queryLowbat, lowBatIseId);
                lowBatIseId = 0;
            }

            // Each custom command is added to Actions once. It is mapped to -1 only when it has no
            // mapping yet, because TryAdd leaves an existing entry, such as turnOn on Level,
            // untouched.
            foreach (var item in blindOperatableChannel.CustomCommandSequences)
            {
                var currentActions = blindOperatableChannel.Actions;
                if (!currentActions.Contains(item.OriginalCommand))
                {
                    currentActions.Add(item.OriginalCommand);
                }

                blindOperatableChannel.OperationDatapointIseIds.TryAdd(item.OriginalCommand, -1);
            }
            // The main channel is added before the slat part, so the early return below still
            // keeps it.
            operatableChannels.Add(blindOperatableChannel);

            // Special blind slat device
            var slatDatapoints = BlindSlatDatapoints(deviceChannel);
            var addSlatsToBlinds = config.DebugSettings.AddSlatsToBlinds;
            // A slat channel is built only when the channel has a LevelSlats or LevelSlats2
            // datapoint, or the debug setting forces one. Otherwise this return inside the ForEach
            // lambda moves on to the next channel.
            if (!addSlatsToBlinds && !slatDatapoints.Any())
                return;

            var resSlat = CapabilityResources.Include(FriendlyNames.Create(FriendlyName.For("de-DE", "Lamellen " + deviceChannel.Name)));
            // NONE and TOGGLE give "1.01", and any other mode gives "0.00". SETVALUE turns the
            // configured percent into a fraction, so 30 gives "0.3" and a null value gives "0".
            // Replace keeps a dot when the current culture formats decimals with a comma.
            var stringLower = config.LouvreConfiguration.LamellaModeLower switch
            {
                LouvreLamellaDeviceAction.NONE or LouvreLamellaDeviceAction.TOGGLE => "1.01",
                LouvreLamellaDeviceAction.SETVALUE => $"{(decimal)config.LouvreConfiguration.LowerLamellaPercentageValue.GetValueOrDefault() / 100}".Replace(",", "."),
                _ => "0.00"
            };

            // LouvreConfiguration Lamella Raisemode "setValue" or "diff" or "toggle"
            var stringRaise = config.LouvreConfiguration.LamellaModeRaise switch
            {
                LouvreLamellaDeviceAction.NONE or LouvreLamellaDeviceAction.TOGGLE => "1.01",
                LouvreLamellaDeviceAction.SETVALUE => $"{(decimal)config.LouvreConfiguration.RaiseLamellaPercentageValue.GetValueOrDefault() / 100}".Replace(",", "."),
                _ => "0.00"
            };

            // For example, a lower SETVALUE of 30 with raise NONE gives
            // "LOWER=0.3,RAISE=1.01,OTHERS=1.01".
            string neighborValues = $"LOWER={stringLower},RAISE={stringRaise},OTHERS=1.01";

            // With a null Address the concatenation still yields "LAM_". Only a RangeController
            // without semantics is registered, under the instance "Blind.Slat". The custom command
            // sequences are the same reference as the main channel's.
            var blindSlatOperatableChannel = new OperatableChannel
            {
                IgnoreChannel = deviceChannel.IgnoreChannel,
                ChannelIseId = deviceChannel.IseId,
                Device = deviceChannel.Device,

                ApplianceId = "LAM_" + deviceChannel.Address?.CleanApplianceId(),
                FriendlyName = "Lamellen " + deviceChannel.Name,
                FriendlyDescription = "Gerät: " + deviceChannel.Name + " Lamellen",

                Actions = new List<OperationDatapointNameEnum>() { OperationDatapointNameEnum.turnOn, OperationDatapointNameEnum.turnOff, OperationDatapointNameEnum.setPercentage, OperationDatapointNameEnum.incrementPercentage,
                            OperationDatapointNameEnum.decrementPercentage, OperationDatapointNameEnum.setRange, OperationDatapointNameEnum.incrementRange, OperationDatapointNameEnum.decrementRange, OperationDatapointNameEnum.setMode, OperationDatapointNameEnum.toggle},

                OperationDatapointIseIds = new(),

                Scopes = deviceChannel.Scopes,
                Rooms = deviceChannel.Rooms,
                Trades = deviceChannel.Trades,
                CustomCommandSequences = deviceChannel.CustomCommandSequences
            }.WithPropertiesFor(AlexaSmartHomeInterface.RangeController, "Blind.Slat", null, resSlat)
            .AsConnectedChannel(1, neighborValues);

            // GetCapabilities flattens ConnectedChannels back in, so the slat range still becomes
            // a capability.
            blindOperatableChannel.ConnectedChannels.Add(blindSlatOperatableChannel);

            // With the debug setting on, the configured id is used and the slat datapoints are
            // ignored. With it off, the early return guarantees the list is not empty, and the
            // first LevelSlats or LevelSlats2 datapoint in channel order is taken.
            var blindSlatDatapoint = addSlatsToBlinds ? null : slatDatapoints.First();
            var blindSlatIseId = addSlatsToBlinds ? config.DebugSettings.AddedSlatsDeviceIseId : blindSlatDatapoint.IseId;
            blindSlatOperatableChannel.AddOperationDatapoint(OperationDatapointNameEnum.turnOn, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.turnOff, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.setPercentage, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.incrementPercentage, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.decrementPercentage, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.setRange, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.incrementRange, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.decrementRange, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.setMode, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.toggle, blindSlatIseId)
            .AddOperationDatapoint(OperationDatapointNameEnum.queryOnOffState, blindSlatIseId);

            // Applies the same custom command merge as the main channel, against the slat
            // channel's own Actions and operation map.
            foreach (var item in blindSlatOperatableChannel.CustomCommandSequences)
            {
                var currentActions = blindSlatOperatableChannel.Actions;
                if (!currentActions.Contains(item.OriginalCommand))
                {
                    currentActions.Add(item.OriginalCommand);
                }

                blindSlatOperatableChannel.OperationDatapointIseIds.TryAdd(item.OriginalCommand, -1);
            }
        });

        return operatableChannels;
    }
}
