using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DALDANEX.DependencyInjection.ApplicationAlive
{
    public static class ApplicationAliveExtensions
    {
        /// <summary>
        /// Registers the application alive status (watchdog) of the application parts
        /// </summary>
        public static IServiceCollection WithApplicationAliveStatus<TApplicationPartsEnum>(this IServiceCollection services)
            where TApplicationPartsEnum : Enum
        {
            services.TryAddSingleton<IApplicationAliveStatus<TApplicationPartsEnum>, ApplicationAliveStatus<TApplicationPartsEnum>>();

            return services;
        }

        /// <summary>
        /// Returns the application alive status of the application parts
        /// </summary>
        public static IApplicationAliveStatus<TApplicationPartsEnum> ApplicationAlive<TApplicationPartsEnum>(this IServiceProvider serviceProvider)
            where TApplicationPartsEnum : Enum
        {
            return serviceProvider.GetRequiredService<IApplicationAliveStatus<TApplicationPartsEnum>>();
        }
    }
}
