using System;
using System.Threading.Tasks;

namespace DALDANEX.DependencyInjection.Mutex
{
    /// <summary>
    /// A named (system wide) mutex that is released asynchronously
    /// </summary>
    public sealed class AsyncMutex : IAsyncDisposable
    {
        private readonly System.Threading.Mutex _mutex;

        /// <summary>
        /// Opens or creates the named mutex
        /// </summary>
        /// <param name="name">The name of the mutex, e.g. 'Global\\Name'</param>
        public AsyncMutex(string name)
        {
            _mutex = new System.Threading.Mutex(false, name);
        }

        public ValueTask DisposeAsync()
        {
            _mutex.Dispose();

            return ValueTask.CompletedTask;
        }
    }
}
