namespace GaldaRel.HostedService.Services
{
    /// <summary>
    /// Configures the worker behavior to process all queued xml rpc messages
    /// </summary>
    public class XmlRpcMessageHandlerConfiguration
    {
        /// <summary>
        /// Toggle runtime statistics
        /// </summary>
        public bool EnableStats { get; set; } 
        
        /// <summary>
        /// The amount tasks to process queue elements in parallel
        /// </summary>
        public int ProcessItemsInParallel { get; set; } = 6;
        
        /// <summary>
        /// Configure the amount of elements to process at once. There is a 1 second delay after processing.
        /// </summary>
        public int ProcessMaximumItemsAtOnce { get; set; } = 6000;
    }
}
