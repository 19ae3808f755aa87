/*
 * Describes one endpoint: its identifier, its path, and an optional base URL that overrides the
 * client's. For takes the identifier from the enum value's string form, which is the key that
 * later lookups use.
 */
namespace DALDANEX.ApiClient.Classes
{
    public class ApiClientEndpoint
    {
        public string Identifier { get; set; }
        public string Url { get; set; }
        public string BaseUrl { get; set; }

        public static ApiClientEndpoint For<TEnum>(TEnum endpoint, string path, string differentBaseUrl = null) where TEnum : Enum
        {
            return new ApiClientEndpoint
            {
                Identifier = $"{endpoint}",
                Url = path,
                BaseUrl = differentBaseUrl
            };
        }
    }
}
