namespace DALDANEX.ApiClient.Exceptions
{
    /// <summary>
    /// The response content could not be converted to the expected response type
    /// </summary>
    public class ResponseTypeException : Exception
    {
        public ResponseTypeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
