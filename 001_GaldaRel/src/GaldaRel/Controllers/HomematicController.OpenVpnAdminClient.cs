/*
 * Wraps three OpenVPN admin client calls and turns each reply into an ExecuteSystemCommandResult,
 * so callers get the same shape as for a system command. A reply counts as success only when it is
 * non-null and its Success flag is true. The success payload is, in turn, the single client
 * configuration, the text "OK", or the collection of configurations. Every other case, including a
 * null reply, becomes a failure that is built the same way in all three methods.
 */
using GaldaRel.Models.Controller;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Interfaces;
using DALDANEX.HConnect.OpenVpnAdmin.ApiClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaldaRel.Controllers
{
    public partial class HomematicController 
    {
        private async Task<ExecuteSystemCommandResult<string>> RetrieveClientCertificateAsync(string username)
        {
            RetrieveClientCertificateResult? result = await OpenVpnAdminClient.RetrieveClientCertificateAsync(username);

            if (result is not null && result.Success is true)
                return ExecuteSystemCommandResult<string>.AsSuccess(result.ClientConfiguration, result.StandardOutput, result.ErrorOutput);

            // The failure exit code is fixed at 5 whatever the reply holds; a null reply gives
            // empty output, empty error text and an empty custom message.
            int exitCode = 5;
            string output = result?.StandardOutput ?? "";
            // Error text is the first non-null of ErrorOutput, ErrorMessage and ExceptionMessage;
            // e.g. a null ErrorOutput with ErrorMessage "timeout" yields "timeout".
            string standardError = result?.ErrorOutput ?? result?.ErrorMessage ?? result?.ExceptionMessage ?? "";
            string? customErrorMessage = result?.Failure ?? "";
            return ExecuteSystemCommandResult<string>.AsFailure(exitCode, output, standardError, customErrorMessage);
        }

        private async Task<ExecuteSystemCommandResult<string>> RevokeOpenVpnConnectClient(string username)
        {
            RevokeOpenVpnClientResult? result = await OpenVpnAdminClient.RevokeOpenVpnConnectClientAsync(username);

            // Revocation returns no data, so the success payload is the fixed text "OK".
            if (result is not null && result.Success is true)
                return ExecuteSystemCommandResult<string>.AsSuccess("OK", result.StandardOutput, result.ErrorOutput);

            int exitCode = 5;
            string output = result?.StandardOutput ?? "";
            string standardError = result?.ErrorOutput ?? result?.ErrorMessage ?? result?.ExceptionMessage ?? "";
            string? customErrorMessage = result?.Failure ?? "";
            return ExecuteSystemCommandResult<string>.AsFailure(exitCode, output, standardError, customErrorMessage);
        }

        private async Task<ExecuteSystemCommandResult<IEnumerable<RetrieveClientCertificateResult>>> RetrieveOpenVpnConnectCertificateAsync(string username)
        {
            RetrieveClientCertificateResult? result = await OpenVpnAdminClient.RetrieveOpenVpnConnectCertificateAsync(username);

            // Unlike RetrieveClientCertificateAsync, this passes on the ClientConfigurations
            // collection rather than a single ClientConfiguration.
            if (result is not null && result.Success is true)
                return ExecuteSystemCommandResult<IEnumerable<RetrieveClientCertificateResult>>.AsSuccess(result.ClientConfigurations, result.StandardOutput, result.ErrorOutput);

            int exitCode = 5;
            string output = result?.StandardOutput ?? "";
            string standardError = result?.ErrorOutput ?? result?.ErrorMessage ?? result?.ExceptionMessage ?? "";
            string? customErrorMessage = result?.Failure ?? "";
            return ExecuteSystemCommandResult<IEnumerable<RetrieveClientCertificateResult>>.AsFailure(exitCode, output, standardError, customErrorMessage);
        }
    }
}
