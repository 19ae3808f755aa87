using DALDANEX.SecureShell.Interfaces;
using DALDANEX.SecureShell.Models;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace DALDANEX.SecureShell.Extensions
{
    public static class SecureShellExtensions
    {
        // Registers the secure shell manager (configuration section 'SecureShell'), the local command process and the process descriptor.
        // IConfiguration and logging must be registered by the host.
        public static IServiceCollection UseSecureShellManager(this IServiceCollection services)
        {
            services.AddSingleton<ISecureShellManager, SecureShellManager>();
            services.AddTransient<IExecuteCommandProcess, ExecuteCommandProcess>();
            services.AddTransient<ExecuteProcessDescriptor>();
            return services;
        }

        public static ISecureShellManager SecureShellManager(this IServiceProvider serviceProvider) => serviceProvider.GetRequiredService<ISecureShellManager>();
    }
}
