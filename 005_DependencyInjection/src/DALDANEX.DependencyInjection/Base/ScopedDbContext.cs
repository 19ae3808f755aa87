using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace DALDANEX.DependencyInjection.Base
{
    /// <summary>
    /// A database context resolved from its own service scope, which is disposed with this instance
    /// </summary>
    /// <typeparam name="TDbContext">Your custom DbContext</typeparam>
    public sealed class ScopedDbContext<TDbContext> : IDisposable where TDbContext : DbContext
    {
        private readonly IServiceScope _serviceScope;

        public TDbContext DbContext { get; }

        public ScopedDbContext(IServiceProvider serviceProvider)
        {
            _serviceScope = serviceProvider.CreateScope();
            DbContext = _serviceScope.ServiceProvider.GetRequiredService<TDbContext>();
        }

        public void Dispose()
        {
            _serviceScope.Dispose();
        }
    }
}
