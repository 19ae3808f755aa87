/*
 * Extension methods that join log-context tuples, fetch the LazyResolverRepository, and attach
 * custom log contexts to BaseDiService instances from outside. They also resolve services without
 * letting resolution exceptions escape.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using DALDANEX.DependencyInjection.Base;

namespace DALDANEX.DependencyInjection.Extensions
{
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Example: ("Api.", "Orders") with no own prefix gives "Api.Orders"; with ownLogPrefix
        /// "Job." it gives "Job.Orders". A null prefix counts as empty.
        /// </summary>
        public static string LogContextFromTuple(this Tuple<string, string> tuple, string ownLogPrefix = "")
        {
            if (string.IsNullOrEmpty(ownLogPrefix))
            {
                // the contract is that the first tuple item is the prefix, the second item is the name of the log context
                return tuple.Item1 + tuple.Item2;
            }

            return ownLogPrefix + tuple.Item2;
        }
        
        /// <summary>
        /// GetRequiredService throws if the repository is not registered; BaseDiService's
        /// constructor catches that and retries from a new scope.
        /// </summary>
        public static LazyResolverRepository LazyRepository(this IServiceProvider serviceProvider) => serviceProvider.GetRequiredService<LazyResolverRepository>();

        /// <summary>
        /// An empty logContext also throws ArgumentNullException. If diClass is not a
        /// BaseDiService, nothing is thrown: an error is logged when an ILoggerFactory is
        /// registered, and otherwise the call does nothing.
        /// </summary>
        public static void CustomLogContext<TDiClassInterface>(this IServiceProvider provider, TDiClassInterface diClass,
            string logContext, string logContextPrefix = "") where TDiClassInterface : class
        {
            if (string.IsNullOrEmpty(logContext))
            {
                throw new ArgumentNullException(nameof(logContext));
            }
            
            if (diClass is not BaseDiService baseDiService)
            {
                var logger = provider.GetService<ILoggerFactory>();
                if (logger == null)
                {
                    return;
                }

                logger.CreateLogger(typeof(DependencyInjectionExtensions)).LogError("Could not create custom log context for service '{Service}'. Service does not inherit BaseDIService", diClass.GetType().Name);
                return;
            }
            
            baseDiService.WithCustomLogContext(provider, logContext, logContextPrefix);
        }

        /// <summary>
        /// Same contract as the name-based overload, but it attaches a resolver that CreateLogger
        /// calls with the provider each time a logger is built.
        /// </summary>
        public static void CustomLogContext<TDiClassInterface>(this IServiceProvider provider, TDiClassInterface diClass, Func<IServiceProvider, Tuple<string, string>> logContextResolver) where TDiClassInterface : class
        {
            if (logContextResolver == null)
            {
                throw new ArgumentNullException(nameof(logContextResolver));
            }
            
            if (diClass is not BaseDiService baseDiService)
            {
                var logger = provider.GetService<ILoggerFactory>();
                if (logger == null)
                {
                    return;
                }

                logger.CreateLogger(typeof(DependencyInjectionExtensions)).LogError("Could not create custom log context for service '{Service}'. Service does not inherit BaseDIService", diClass.GetType().Name);
                return;
            }
            
            baseDiService.WithCustomLogContext(provider, logContextResolver);
        }

        
        /// <summary>
        /// Every exception during resolution becomes default, including failures inside a service's
        /// constructor. So a null result does not tell a missing registration apart from a failed
        /// construction.
        /// </summary>
        public static TService? SafeGetService<TService>(this IServiceProvider provider)
        {
            try
            {
                return provider.GetService<TService>();
            }
            catch (Exception)
            {
                return default;
            }
        }

        /// <summary>
        /// Non-generic form with the same rule: any exception thrown by GetService becomes null.
        /// </summary>
        public static object? SafeGetService(this IServiceProvider provider, Type service)
        {
            try
            {
                return provider.GetService(service);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
