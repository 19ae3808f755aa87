/*
 * Result models for client operations carry an exit code, standard error, standard output and a
 * failure text. The generic base takes the concrete result type as TModel, and each derived class
 * here passes itself. As a result, ForExitCode creates the right type, and each With method
 * returns the same instance typed as the derived class. Calls can therefore chain, for example
 * VpnCreateClientPackageResultModel.ForExitCode(0).WithStdOutput(text).WithClientPackage(name,
 * data, version).
 */
namespace GaldaRel.Models.Controller
{
    public class VpnClientRequestResultModel
    {
        public int ExitCode { get; set; }
        public string StdError { get; set; }
        public string StdOutput { get; set; }
        public string Failure { get; set; }
    }

    public class VpnClientRequestResultModel<TModel> : VpnClientRequestResultModel
        where TModel : VpnClientRequestResultModel, new()
    {

        /// <summary>
        /// The new() constraint lets this static factory create a TModel. It sets only ExitCode,
        /// and the text fields stay null until the With methods fill them.
        /// </summary>
        public static TModel ForExitCode(int exitCode)
        {
            TModel result = new TModel();
            result.ExitCode = exitCode;
            return result;
        }

        public TModel WithStdError(string error)
        {
            this.StdError = error;
            // The as cast returns this same object, not a copy, because each derived class is its
            // own TModel.
            return this as TModel;
        }

        public TModel WithStdOutput(string output)
        {
            this.StdOutput = output;
            return this as TModel;
        }

        public TModel WithFailure(string failure)
        {
            this.Failure = failure;
            return this as TModel;
        }
    }

    [Serializable]
    public class VpnCreateClientPackageResultModel : VpnClientRequestResultModel<VpnCreateClientPackageResultModel>
    {
        /// <summary>
        /// With private setters, these three are filled only by WithClientPackage, which sets them
        /// together.
        /// </summary>
        public string ClientPackageEncodedBinary { get; private set; }
        public string ClientPackageName { get; private set; }
        public string ClientPackageVersion { get; private set; }

        public VpnCreateClientPackageResultModel WithClientPackage(string name, string encodedBinary, string version)
        {
            this.ClientPackageEncodedBinary = encodedBinary;
            this.ClientPackageName = name;
            this.ClientPackageVersion = version;
            return this;
        }
    }
    [Serializable]
    public class VpnCreateOpenVpnConnectSettingsResultModel : VpnClientRequestResultModel<VpnCreateOpenVpnConnectSettingsResultModel>
    {
        public string OpenVpnSettings { get; private set; }
        public string CommonName { get; private set; }
        public IEnumerable<VpnCreateOpenVpnConnectSettingsResultModel> MultipleOpenVpnSettings { get; private set; }


        public VpnCreateOpenVpnConnectSettingsResultModel WithOpenVpnSettings(string commonName, string settings)
        {
            this.OpenVpnSettings = settings;
            this.CommonName = commonName;
            return this;
        }

        public VpnCreateOpenVpnConnectSettingsResultModel WithOpenVpnSettings(IEnumerable<DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models.RetrieveClientCertificateResult> configurations)
        {
            // Builds one nested result per configuration from its CommonName and
            // ClientConfiguration. ToList runs the projection once, at call time. The nested
            // results keep exit code 0 and null output texts.
            this.MultipleOpenVpnSettings = configurations.Select(c => (new VpnCreateOpenVpnConnectSettingsResultModel().WithOpenVpnSettings(c.CommonName, c.ClientConfiguration))).ToList();
            return this;
        }

    }

    [Serializable]
    public class VpnRevokeOpenVpnConnectClientResultModel : VpnClientRequestResultModel<VpnRevokeOpenVpnConnectClientResultModel>
    {
        public string OpenVpnSettings { get; private set; }
    }
}
