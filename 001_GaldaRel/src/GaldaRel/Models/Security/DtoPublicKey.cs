/*
 * Transfer object holding a public key and router, client and backend access tokens. It also
 * carries a list of event gateway access tokens, a resolved client address, the
 * SignedCertificateEncodedPfxData string, a SendInitialClients flag and the backend start time.
 */
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Classes;

namespace GaldaRel.Models.Security
{
    public class DtoPublicKey
    {
        #region fields

        #endregion

        #region properties
        public string            PublicKey                 { get; set; }
        public string            RouterAccessToken         { get; set; }
        public string            ClientAccessToken         { get; set; }
        public bool              SendInitialClients        { get; set; }
        public List<HConnectAlexaEventgatewayAccessToken> AllTokens { get; set; }
        public string            ResolvedClientAddress     { get; set; }
        public string            SignedCertificateEncodedPfxData { get; set; }
        public string            BackendAccessToken        { get; set; }
        public DateTime          BackendStartedAt          { get; set; }
        #endregion
    }
}
