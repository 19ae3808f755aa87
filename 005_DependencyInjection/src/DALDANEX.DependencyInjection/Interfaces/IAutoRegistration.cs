namespace DALDANEX.DependencyInjection.Interfaces
{
    /// <summary>
    /// An interface deriving from this interface is used as service type when an auto registered class has no registration type
    /// </summary>
    public interface IAutoRegistration
    {
    }
}
