/*
 * Base class for services resolved from dependency injection. On the first read of ServiceProvider
 * it decides whether to use the injected provider directly or a private child scope; the
 * AutoRegisterAttribute CreateScope flag, the CreateScope override or Decouple choose the scope.
 * It carries a custom log context, given as a name plus prefix or as a resolver. That context can
 * be set after construction through WithCustomLogContext or copied from the scoped
 * CustomLogContextRegistration, and CreateLogger uses it to choose the logger category. The
 * constructor registers the runtime type with a LazyResolverRepository, which LazyResolver draws
 * from later. Dispose releases any scopes and the mutex this instance created.
 */
using System;
using System.Linq;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Extensions;
using DALDANEX.DependencyInjection.Mutex;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DALDANEX.DependencyInjection.Base
{
    public class BaseDiService : IDisposable
    {
        /// <summary>
        /// The provider given to the constructor. It is the parent of every scope created here and
        /// is never disposed by this class.
        /// </summary>
        private readonly IServiceProvider _baseServiceProvider;

        /// <summary>
        /// Set only when the ServiceProvider getter creates a dedicated scope; Dispose releases it.
        /// </summary>
        private IServiceScope? _serviceScope;

        /// <summary>
        /// Fallback scope used when LazyResolverRepository cannot be resolved directly. Both the
        /// constructor and SafeCreateLazyResolverRepository check it for null first, so one
        /// instance creates at most one.
        /// </summary>
        private IServiceScope? _lazyResolverScope;
        
        /// <summary>
        /// Cache for the getter. Once it is non-null the scope decision is fixed, and Decouple
        /// refuses to run.
        /// </summary>
        private IServiceProvider? _serviceProvider;

        private LazyResolverRepository LazyResolverRepository => LazyResolverRepositoryInitializer.Value;

        /// <summary>
        /// Lazy, so the repository is only looked up when LazyResolver is first called.
        /// </summary>
        private Lazy<LazyResolverRepository> LazyResolverRepositoryInitializer { get; }
        
        /// <summary>
        /// Copies of the log context that CreateLogger reads. They are filled by
        /// WithCustomLogContext or copied from a CustomLogContextRegistration in the getter.
        /// </summary>
        private string? CustomLogContext { get; set; }
        private string? LogContextPrefix { get; set; }
        private Func<IServiceProvider, Tuple<string, string>>? LogContextResolver { get; set; }
        
        /// <summary>
        /// The service will create our own servicescope during first resolve and will dispose it if the class is deconstructed (through IDisposable implementation)
        /// </summary>
        /// <remarks>Do not create a new scope for every database service. This would disable the connection pool of Entity Framework!</remarks>
        private bool CreateScopeFromAttribute { get; set; }

        /// <summary>
        /// The field target puts NonSerialized on the auto-property's backing field; together with
        /// JsonIgnore this keeps the mutex out of serialization.
        /// </summary>
        [field: NonSerialized]
        [JsonIgnore]
        private AsyncMutex? AsyncMutex { get; set; }

        /// <summary>
        /// Creates the mutex only once per instance. The name is a fixed literal, so every instance
        /// that calls this, from any subclass, gets a mutex with the same name.
        /// </summary>
        protected void EnsureMutex()
        {
            if (AsyncMutex != null)
            {
                return;
            }

            AsyncMutex = new AsyncMutex("Global\\PaypalAccessTokenMutex");
        }

        [JsonIgnore]
        public IServiceProvider ServiceProvider
        {
            get
            {
                if (_serviceProvider != null)
                {
                    return _serviceProvider;
                }

                // The attribute is read with inherit set to true. A Scoped lifetime combined with
                // any CreateScope flag throws, because the container already provides a scope for
                // that service.
                if (GetType().GetCustomAttributes(typeof(AutoRegisterAttribute), true).FirstOrDefault() is AutoRegisterAttribute autoRegisterAttribute)
                {
                    if (autoRegisterAttribute.ServiceLifetime == ServiceLifetime.Scoped && (autoRegisterAttribute.CreateScope || CreateScope))
                    {
                        throw new InvalidOperationException($"The type '{GetType().Name}' should be registered as scoped service but has also the 'CreateScope' flag set either in the AutoRegisterAttribute or in the type implementation itself. This would lead to double scoped services which is not supported. Remove the CreateScope flag");
                    }

                    // Stored so that Dispose also disposes the scope when only the attribute asked
                    // for it.
                    CreateScopeFromAttribute = autoRegisterAttribute.CreateScope;
                }
                
                // No dedicated scope is wanted here, so the base provider is used as is. The log
                // context is copied from that provider's registration only if none was set on this
                // instance. Example: another service in the same scope called CustomLogContext
                // first; this service then inherits that name and prefix.
                if (!CreateScopeFromAttribute && !CreateScope && !DecoupleServiceProvider)
                {
                    _serviceProvider = _baseServiceProvider;
                    
                    // do not cross-check for the possibility if one of the following are set, since this means we should not need to resolve the log context from service collection itself
                    if (!string.IsNullOrEmpty(CustomLogContext) || LogContextResolver != null)
                    {
                        return _serviceProvider;
                    }

                    // SafeGetService returns null instead of throwing when resolution fails, so a
                    // missing registration leaves the log context empty.
                    var registration = _serviceProvider.SafeGetService<CustomLogContextRegistration>();
                    if (registration == null)
                    {
                        return _serviceProvider;
                    }

                    CustomLogContext = registration.CustomLogContext;
                    LogContextPrefix = registration.LogContextPrefix;
                    LogContextResolver = registration.LogContextResolver;

                    return _serviceProvider;
                }
                
                // The registration is read from the parent before the scope exists.
                // CustomLogContextRegistration is scoped, so the new scope gets a fresh empty
                // instance, and the parent's values are copied into it below. Services resolved
                // inside the child scope then see the same log context.
                var tempCustomLogContext = _baseServiceProvider.SafeGetService<CustomLogContextRegistration>();
                
                _serviceScope = _baseServiceProvider.CreateScope();
                _serviceProvider = _serviceScope.ServiceProvider;
                
                if (tempCustomLogContext == null)
                {
                    return _serviceProvider;
                }

                var tempRegistration = _serviceProvider.GetRequiredService<CustomLogContextRegistration>();
                tempRegistration.CustomLogContext = tempCustomLogContext.CustomLogContext;
                tempRegistration.LogContextPrefix = tempCustomLogContext.LogContextPrefix;
                tempRegistration.LogContextResolver = tempCustomLogContext.LogContextResolver;
                
                return _serviceProvider;
            }
        }
        
        /// <summary>
        /// Resolved anew on each access, through ServiceProvider, so the first read also fixes the
        /// scope decision.
        /// </summary>
        [JsonIgnore] protected IConfiguration Configuration => ServiceProvider.GetRequiredService<IConfiguration>();
        
        /// <summary>
        /// Dictates if this service creates a dedicated service scope for all its services (services from constructor dependency injection) (Default for scoped services: False)
        /// </summary>
        [JsonIgnore]
        protected virtual bool CreateScope => false;
        
        /// <summary>
        /// This can be either set by your library OR from your very service 
        /// </summary>
        [JsonIgnore]
        protected virtual string? SeperateLogContext => null;

        /// <summary>
        /// This can be either set by your library OR from your very service 
        /// </summary>
        [JsonIgnore]
        protected virtual string? SeperateLogContextPrefix => null;

        /// <summary>
        /// This property can only be set from your library to allow your service to be logged with the original service name but have a modified prefix
        /// </summary>
        [JsonIgnore]
        protected virtual string? ReplaceCustomLogContextPrefix => null;
        
        /// <summary>
        /// Set only by Decouple; it forces a dedicated scope just like CreateScope.
        /// </summary>
        private bool DecoupleServiceProvider { get; set; }

        /// <summary>
        /// Dots are replaced with underscores, so "Orders.Import" becomes "Orders_Import". The
        /// value is written both to the provider's registration, where later services in that scope
        /// pick it up, and to this instance. BaseDiServiceLoggable caches its logger on first use,
        /// so this must run before Logger is first read to take effect.
        /// </summary>
        internal void WithCustomLogContext(IServiceProvider provider, string logContext, string logContextPrefix = "")
        {
            // prevent dots because seq does weird things with collection access otherwise
            var tempContext = logContext.Replace(".", "_");
            
            var registration = provider.SafeGetService<CustomLogContextRegistration>();
            if (registration != null)
            {
                registration.CustomLogContext = tempContext;
                registration.LogContextPrefix = logContextPrefix;
            }
            
            CustomLogContext = tempContext;
            LogContextPrefix = logContextPrefix;

        }
        
        /// <summary>
        /// Sets only the resolver and leaves CustomLogContext alone. If a name was set earlier,
        /// CreateLogger still prefers that name over this resolver.
        /// </summary>
        internal void WithCustomLogContext(IServiceProvider provider, Func<IServiceProvider, Tuple<string, string>> logContextResolver)
        {
            var registration = provider.SafeGetService<CustomLogContextRegistration>();
            if (registration != null)
            {
                registration.LogContextResolver = logContextResolver;
            }

            LogContextResolver = logContextResolver;
        }

        /// <summary>
        /// Precedence is SeperateLogContext first, then CustomLogContext, then LogContextResolver,
        /// and last the runtime type. Example: CustomLogContext "Orders_Import" with
        /// LogContextPrefix "Api." gives the category "Api.Orders_Import"; with
        /// ReplaceCustomLogContextPrefix "Job." it gives "Job.Orders_Import".
        /// </summary>
        internal ILogger CreateLogger(IServiceProvider provider)
        {
            if (string.IsNullOrEmpty(SeperateLogContext))
            {
                if (string.IsNullOrEmpty(CustomLogContext))
                {
                    if (LogContextResolver == null)
                    {
                        return provider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
                    }

                    // The resolver is called on every CreateLogger call. When
                    // ReplaceCustomLogContextPrefix is set, it replaces the tuple's Item1 prefix.
                    return provider.GetRequiredService<ILoggerFactory>()
                        .CreateLogger(LogContextResolver(provider).LogContextFromTuple(ReplaceCustomLogContextPrefix));
                }

                if (!string.IsNullOrEmpty(ReplaceCustomLogContextPrefix))
                {
                    return provider.GetRequiredService<ILoggerFactory>()
                        .CreateLogger(ReplaceCustomLogContextPrefix + CustomLogContext);
                }
                
                return provider.GetRequiredService<ILoggerFactory>().CreateLogger(LogContextPrefix + CustomLogContext);
            }

            // A null SeperateLogContextPrefix concatenates as an empty string, so the category is
            // then just SeperateLogContext.
            return provider.GetRequiredService<ILoggerFactory>().CreateLogger(SeperateLogContextPrefix + SeperateLogContext);
        }
        
        public void Dispose()
        {
            // A dedicated scope is disposed only if one of the scope flags is set and the getter
            // actually created it. The base provider is never disposed here.
            if (CreateScopeFromAttribute || CreateScope || DecoupleServiceProvider)
            {
                // ensure the service provider was resolved first
                if (_serviceProvider != null && _serviceScope != null)
                {
                    // dispose manually created service scope
                    _serviceScope.Dispose();
                }
            }
            
            _lazyResolverScope?.Dispose();
            
            // ReSharper disable once MethodHasAsyncOverloadWithCancellation
            AsyncMutex?.DisposeAsync().GetAwaiter().GetResult(); // intended
            
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// May return null, depending on the repository. The first call triggers the repository
        /// lookup through the Lazy.
        /// </summary>
        protected Lazy<TResolved>? LazyResolver<TResolved>() where TResolved : class
        {
            return LazyResolverRepository.TryLazyResolver<TResolved>();
        }

        /// <summary>
        /// First tries the repository through ServiceProvider, which also fixes the scope decision.
        /// If that yields null, it resolves from the fallback scope, and there GetRequiredService
        /// throws if the repository is still unavailable.
        /// </summary>
        private LazyResolverRepository SafeCreateLazyResolverRepository()
        {
            var repository = ServiceProvider.SafeGetService<LazyResolverRepository>();
            if (repository == null)
            {
                if (_lazyResolverScope == null)
                {
                    _lazyResolverScope = ServiceProvider.CreateScope();
                }
                
                repository = _lazyResolverScope.ServiceProvider.GetRequiredService<LazyResolverRepository>();
            }

            return repository;
        }
        
        protected BaseDiService(IServiceProvider serviceProvider)
        {
            // This constructor runs for LazyResolverRepository itself. That instance skips
            // self-registration, and its own LazyResolver path throws instead of looking itself
            // up.
            var isLazyResolver = GetType() == typeof(LazyResolverRepository);
            _baseServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            LazyResolverRepositoryInitializer = !isLazyResolver
                // ReSharper disable once SuspiciousTypeConversion.Global
                ? new Lazy<LazyResolverRepository>(SafeCreateLazyResolverRepository)
                : new Lazy<LazyResolverRepository>(() => throw new InvalidOperationException("Don't do this"));

            if (isLazyResolver)
            {
                return;
            }

            LazyResolverRepository repository;
            try
            {
                // If resolving from the given provider throws, the repository is taken from a new
                // fallback scope instead, and the current type is registered there.
                repository = serviceProvider.LazyRepository();
            }
            catch (Exception)
            {
                if (_lazyResolverScope == null)
                {
                    _lazyResolverScope = serviceProvider.CreateScope();
                }
                repository = _lazyResolverScope.ServiceProvider.LazyRepository();
            }
            
            repository.RegisterServices(GetType());
        }

        /// <summary>
        /// Must be called before anything reads ServiceProvider, including Configuration, Logger or
        /// LazyResolver; otherwise it throws. Reading ServiceProvider at the null check creates the
        /// dedicated scope immediately, and the method returns this for chaining.
        /// </summary>
        protected BaseDiService Decouple()
        {
            if (_serviceProvider != null)
            {
                throw new InvalidOperationException("Too late...");
            }

            DecoupleServiceProvider = true;
            if (ServiceProvider == null)
            {
                throw new InvalidOperationException("Unable to create decoupled serviceprovider");
            }

            return this;
        }
    }
    
    
    /// <summary>
    /// A base service that provides a logger that can be overwritten by the contexts that are set on registration
    /// </summary>
    public class BaseDiServiceLoggable : BaseDiService
    {
        private Lazy<ILogger> LoggerInitializer { get; }
        /// <summary>
        /// Built on first access from the current log context. Context set after construction but
        /// before that first access is used; later changes are not.
        /// </summary>
        protected ILogger Logger => LoggerInitializer.Value;

        protected BaseDiServiceLoggable(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            LoggerInitializer = new Lazy<ILogger>(() => CreateLogger(ServiceProvider));
        }
    }
}
