using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DALDANEX.DependencyInjection.Base
{
    /// <summary>
    /// Base for services that use a DbContext. The context is resolved from ServiceProvider on
    /// first use, not in the constructor.
    /// </summary>
    public class BaseDiDatabaseService<TDbContext> : BaseDiService where TDbContext : DbContext
    {
        private Lazy<TDbContext> DbContextInitializer { get; }
        
        //Use a lazy as the DbContext inside our value will not be resolved on application startup
        protected TDbContext DbContext => DbContextInitializer.Value;

        /// <summary>
        /// Do not create a new scope for every database service. This would disable the connection pool of Entity Framework! Scopes will be created only if setting 'CreateScope(byte)' to 1 is set explicitly 
        /// </summary>
        // ReSharper disable once ConvertToAutoPropertyWhenPossible
        protected override bool CreateScope => false;

        /// <summary>
        /// Each call returns a new ScopedDbContext over the same ServiceProvider; the caller holds
        /// that instance.
        /// </summary>
        protected ScopedDbContext<TDbContext> ScopedDbContext()
        {
            return new ScopedDbContext<TDbContext>(ServiceProvider);
        }
        
        protected BaseDiDatabaseService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // The first access to DbContext triggers the ServiceProvider getter. That getter may
            // create this service's own scope, so the context comes from that scope when one is
            // created.
            DbContextInitializer = new Lazy<TDbContext>(() => ServiceProvider.GetRequiredService<TDbContext>());
        }
    }

    /// <summary>
    /// Extension class for baseDIDatabaseService to provide a ILogger service
    /// </summary>
    /// <typeparam name="TDbContext">Your custom DbContext</typeparam>
    public class BaseDiLoggableDatabaseService<TDbContext> : BaseDiDatabaseService<TDbContext> where TDbContext : DbContext
    {
        private Lazy<ILogger> LoggerInitializer { get; }

        protected ILogger Logger => LoggerInitializer.Value;

        protected BaseDiLoggableDatabaseService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // The category is always the runtime type. The log-context overrides used by
            // BaseDiServiceLoggable are not applied here.
            LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
        }
    }
}
