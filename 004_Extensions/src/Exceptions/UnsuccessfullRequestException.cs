namespace DALDANEX.ApiClient.Exceptions
{
    /// <summary>
    /// A request answered with a failed http status code
    /// </summary>
    public class UnsuccessfullRequestException : Exception
    {
        /// <summary>
        /// The message for the user (the response content), if any
        /// </summary>
        public string? UserMessage { get; }

        public UnsuccessfullRequestException(string message) : base(message)
        {
        }

        public UnsuccessfullRequestException(string message, string userMessage) : base(message)
        {
            UserMessage = userMessage;
        }
    }
}
