/*
 * Keeps objects for each client in a two-level dictionary: the outer key is the client name and
 * the inner key is a data key. Reads return null when either level is missing or when the stored
 * object is not of the requested type. The dictionary getter creates a client's inner dictionary
 * on first use.
 */
namespace DALDANEX.ApiClient.Classes
{
    public class ApiClientDataRepository
    {
        private Dictionary<string, Dictionary<string, object>> ApiClientData { get; } = new Dictionary<string, Dictionary<string, object>>();

        public TDataType GetData<TDataType>(string clientName, string dataKey) where TDataType : class
        {
            if (!ApiClientData.TryGetValue(clientName, out var clientDictionary) ||
                !clientDictionary.TryGetValue(dataKey, out var value))
            {
                return null;
            }

            return value as TDataType;
        }

        public Dictionary<string, object> GetApiClientDataDictionary(string clientName)
        {
            if (ApiClientData.TryGetValue(clientName, out var dictionary))
            {
                return dictionary;
            }

            dictionary = new Dictionary<string, object>();
            ApiClientData.Add(clientName, dictionary);

            return dictionary;
        }
    }
}
