using System;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.DependencyInjection.Attributes
{
    /// <summary>
    /// Marks a class to be registered in the service collection by 'UseAutoRegistration'
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class AutoRegisterAttribute : Attribute
    {
        /// <summary>
        /// The lifetime the service is registered with
        /// </summary>
        public ServiceLifetime ServiceLifetime { get; }

        /// <summary>
        /// The service type to register the class for. If not set, the first interface deriving from IAutoRegistration or the class itself is registered
        /// </summary>
        public Type? RegistrationType { get; }

        /// <summary>
        /// Services deriving from BaseDiService create their own service scope on first resolve
        /// </summary>
        public bool CreateScope { get; set; }

        protected AutoRegisterAttribute(ServiceLifetime serviceLifetime, Type? registrationType)
        {
            ServiceLifetime = serviceLifetime;
            RegistrationType = registrationType;
        }
    }

    /// <summary>
    /// Registers the class as singleton service
    /// </summary>
    public class AutoRegisterSingletonAttribute : AutoRegisterAttribute
    {
        public AutoRegisterSingletonAttribute(Type? registrationType = null) : base(ServiceLifetime.Singleton, registrationType)
        {
        }
    }

    /// <summary>
    /// Registers the class as scoped service
    /// </summary>
    public class AutoRegisterScopedAttribute : AutoRegisterAttribute
    {
        public AutoRegisterScopedAttribute(Type? registrationType = null) : base(ServiceLifetime.Scoped, registrationType)
        {
        }
    }

    /// <summary>
    /// Registers the class as transient service
    /// </summary>
    public class AutoRegisterTransientAttribute : AutoRegisterAttribute
    {
        public AutoRegisterTransientAttribute(Type? registrationType = null) : base(ServiceLifetime.Transient, registrationType)
        {
        }
    }
}
