namespace GaldaRel.Models.Controller
{
    /// <summary>
    /// What caused an event sent to the Alexa Event Gateway.
    /// </summary>
    public enum AlexaEventCauseType
    {
        None,
        PhysicalInteraction,
        AppInteraction,
        PeriodicPoll,
        RuleTrigger,
        VoiceInteraction,
        DeviceInteraction,
        UserInitiatedDeletion
    }
}
