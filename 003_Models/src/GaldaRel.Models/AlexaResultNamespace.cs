/*
 * Two result namespaces, numbered 0 and 1 in declaration order.
 */
namespace GaldaRel.Models
{
    public enum AlexaResultNamespace
    {
        AlexaConnectedHomeControl,
        AlexaConnectedHomeDiscovery
    }
}
