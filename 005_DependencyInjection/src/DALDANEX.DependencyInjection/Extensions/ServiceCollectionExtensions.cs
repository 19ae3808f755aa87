/*
 * Scans the application assemblies already loaded into the current AppDomain for types marked with
 * AutoRegisterAttribute and adds one descriptor per type. The attribute's RegistrationType is used
 * if given. Otherwise the first implemented interface that itself extends IAutoRegistration is
 * used. Failing both, the concrete type is registered with a factory that resolves its first
 * public constructor's parameters. Assemblies not yet loaded when UseAutoRegistration runs are not
 * scanned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.DependencyInjection.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Null or empty names are filtered. Example: "Serilog.Sinks.Console" and "Serilog" are
        /// filtered, but "SerilogX" is scanned, because it neither starts with "Serilog." nor
        /// equals "Serilog".
        /// </summary>
        private static bool IsFilteredAssembly(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                return true;
            }

            return assemblyName.StartsWith("System.") || assemblyName.StartsWith("Microsoft.") || assemblyName.StartsWith("Serilog.") || assemblyName.Equals("Serilog") || assemblyName.Equals("netstandard");
        }

        private static IEnumerable<System.Reflection.Assembly> FilteredApplicationAssemblies(this AppDomain appDomain)
        {
            return appDomain.GetAssemblies().Where(a => !IsFilteredAssembly(a.GetName().Name));
        }
        
        public static IServiceCollection UseAutoRegistration(this IServiceCollection services)
        {
            // GetTypes throws ReflectionTypeLoadException when some types in an assembly cannot
            // load. That exception is not caught here, so it escapes UseAutoRegistration.
            var autoRegTypes = AppDomain.CurrentDomain.FilteredApplicationAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.GetCustomAttributes(typeof(AutoRegisterAttribute), true).Length > 0);

            foreach (var possibleType in autoRegTypes)
            {
                // Inherit is true in both lookups, so an attribute on a base class also registers
                // its subclasses.
                var autoRegistrationAttribute = possibleType.GetCustomAttribute<AutoRegisterAttribute>(true);

                if (autoRegistrationAttribute == null)
                {
                    continue;
                }

                // An explicit RegistrationType wins, and the interfaces are not inspected at all.
                if (autoRegistrationAttribute.RegistrationType != null)
                {
                    services.Add(new ServiceDescriptor(autoRegistrationAttribute.RegistrationType, possibleType, autoRegistrationAttribute.ServiceLifetime));
                    continue;
                }

                var possibleInterfaces = possibleType.GetInterfaces();
            
                var interfaceFound = false;
                foreach (var @interface in possibleInterfaces)
                {
                    // make sure interface is automatic registration interface (or interface inherits it)
                    if (!@interface.GetInterfaces().Contains(typeof(IAutoRegistration)))
                    {
                        continue;
                    }

                    services.Add(new ServiceDescriptor(@interface, possibleType, autoRegistrationAttribute.ServiceLifetime));
                    interfaceFound = true;
                    break;
                }

                if (interfaceFound)
                {
                    continue;
                }
            
                // if no interface found, register the type as itself
                switch (autoRegistrationAttribute.ServiceLifetime)
                {
                    case ServiceLifetime.Singleton:
                        services.AddSingleton(possibleType, provider =>
                        {
                            var constructor = possibleType.GetConstructors().FirstOrDefault();
                            var constructorParameters = constructor!.GetParameters();
            
                            var resolvedObjects = new List<object?>();
                            foreach (var parameter in constructorParameters)
                            {
                                var resolvedObject = parameter.ParameterType == typeof(IServiceProvider) ? provider : provider.GetRequiredService(parameter.ParameterType);
                                resolvedObjects.Add(resolvedObject);
                            }
                        
                            return Activator.CreateInstance(possibleType, resolvedObjects.ToArray());
                        });
                        break;
                    
                    case ServiceLifetime.Scoped:
                        // Here the provider is the current scope's provider, so a BaseDiService
                        // created this way uses that scope as its base provider.
                        services.AddScoped(possibleType, provider =>
                        {
                            var constructor = possibleType.GetConstructors().FirstOrDefault();
                            var constructorParameters = constructor!.GetParameters();
            
                            var resolvedObjects = new List<object?>();
                            foreach (var parameter in constructorParameters)
                            {
                                var resolvedObject = parameter.ParameterType == typeof(IServiceProvider) ? provider : provider.GetRequiredService(parameter.ParameterType);
                                resolvedObjects.Add(resolvedObject);
                            }
                        
                            return Activator.CreateInstance(possibleType, resolvedObjects.ToArray());
                        });
                        break;
                    
                    case ServiceLifetime.Transient:
                        // A new instance is built on every resolve, each with its own constructor
                        // arguments resolved from the requesting provider.
                        services.AddTransient(possibleType, provider =>
                        {
                            var constructor = possibleType.GetConstructors().FirstOrDefault();
                            var constructorParameters = constructor!.GetParameters();
            
                            var resolvedObjects = new List<object?>();
                            foreach (var parameter in constructorParameters)
                            {
                                var resolvedObject = parameter.ParameterType == typeof(IServiceProvider) ? provider : provider.GetRequiredService(parameter.ParameterType);
                                resolvedObjects.Add(resolvedObject);
                            }
                        
                            return Activator.CreateInstance(possibleType, resolvedObjects.ToArray());
                        });
                        break;
                    // Reached only for a ServiceLifetime value outside the three defined members.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(autoRegistrationAttribute.ServiceLifetime));
                }

            }

            // Returns the same collection so calls can be chained.
            return services;
        }
    }
}
