/*
 * Fluent request object for one named process run. The manager's CreateProcess sets Process,
 * Descriptor or InitException, callers chain the With methods to add a description, correlation
 * text and arguments, and ExecuteAsync hands the object back to the manager's ExecuteProcessAsync.
 * The manager reads the stored values only when the run executes.
 */
using DALDANEX.SecureShell.Classes;
using DALDANEX.SecureShell.Configuration;
using DALDANEX.SecureShell.Extensions;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace DALDANEX.SecureShell.Models
{
    public class ExecuteProcessDescriptor
    {
        private IServiceProvider ServiceProvider { get; }

        public string ProcessDescription { get; private set; }
        public string CorrelationInformation { get; private set; }
        public string Process { get; set; }
        public SecureShellExecuteProcessDescriptor Descriptor { get; set; }
        public Exception InitException { get; set; }

        /// <summary>
        /// Empty by default, so a run without WithArguments uses only the configured command;
        /// WithArguments stores the caller's array itself.
        /// </summary>
        private object[] _useArguments = Array.Empty<object>();

        public ExecuteProcessDescriptor(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public ExecuteProcessDescriptor WithCorrelationInformation(string information)
        {
            this.CorrelationInformation = information;
            return this;
        }

        public ExecuteProcessDescriptor WithProcessDescription(string description)
        {
            this.ProcessDescription = description;
            return this;
        }

        public ExecuteProcessDescriptor WithArguments(params object[] arguments)
        {
            _useArguments = arguments;
            return this;
        }

        public object[] GetArguments() => _useArguments;

        /// <summary>
        /// Resolves the manager from the injected provider on each call and passes this instance to
        /// it.
        /// </summary>
        public async Task<ExecuteProcessResult> ExecuteAsync()
        {
            var secureShellManager = ServiceProvider.SecureShellManager();
            return await secureShellManager.ExecuteProcessAsync(this);
        }
    }
}
