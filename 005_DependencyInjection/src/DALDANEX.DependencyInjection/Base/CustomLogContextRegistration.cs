/*
 * Scoped holder for a log context that BaseDiService instances resolved in the same scope share.
 * WithCustomLogContext writes it, and the ServiceProvider getter reads it or copies it into child
 * scopes. GetLogContext returns the prefix plus the name when a name is set, otherwise the
 * resolver's Item1 plus Item2, otherwise an empty string.
 */
using System;
using DALDANEX.DependencyInjection.Attributes;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.DependencyInjection.Base
{
    [AutoRegisterScoped]
    public class CustomLogContextRegistration
    {
        internal string? CustomLogContext { get; set; }

        internal string? LogContextPrefix { get; set; }
        
        internal Func<IServiceProvider, Tuple<string, string>>? LogContextResolver { get; set; }

        internal string GetLogContext(IServiceProvider provider)
        {
            if (!string.IsNullOrEmpty(CustomLogContext))
            {
                return LogContextPrefix + CustomLogContext;
            }

            if (LogContextResolver != null)
            {
                return LogContextResolver(provider).Item1 + LogContextResolver(provider).Item2;
            }
            
            return "";
        }
    }
}
