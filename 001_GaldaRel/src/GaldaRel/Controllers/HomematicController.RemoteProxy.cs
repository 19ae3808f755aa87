/*
 * Asks the secure shell manager to run a named proxy-creation process for a user and reports its
 * outcome. Input values are logged, and values placed in double quotes are escaped with
 * EscapeDoubleQuotedShellArgument. The process result is then logged and mapped into a result
 * model that also carries the proxy URL.
 */
using GaldaRel.Models.Controller;
using DALDANEX.SecureShell.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace GaldaRel.Controllers
{
    public partial class HomematicController 
    { 
        private async Task<HomematicRemoteCreateProxyResultModel> HomematicRemoteCreateProxyInternalAsync(HomematicRemoteCreateProxyRequestModel model)
        {
            int port = model.HomematicRemotePort;
            string username = model.Username;
            // Dots become hyphens to form the id, e.g. "a.b" becomes "a-b".
            string uniqueId = model.Username.Replace('.', '-');
            // The password is escaped here and left out of the log lines below.
            string password = EscapeDoubleQuotedShellArgument(model.HomematicRemotePassword);
            // Falls back to a fixed address when the gateway, its client configuration or the
            // hostname is null.
            string virtualIpAddress = Gateway?.ClientConfiguration?.HomematicHostname ?? "8.8.8.8";
            string emailAddress = model.EmailAddress;

            Logger.LogInformation("Create HomematicRemote Proxy");
            Logger.LogInformation("Username            : {Username}", username);
            Logger.LogInformation("Email-Address       : {EmailAddress}", emailAddress);
            Logger.LogInformation("HomematicRemote Port: {Port}", port);
            Logger.LogInformation("Virtual IP          : {VirtualIp}", virtualIpAddress);
            
            var result = await ServiceProvider.SecureShellManager()
                .CreateProcess("CreateHomematicRemoteProxy")
                .WithProcessDescription("Create homematic remote proxy")
                .WithArguments(EscapeDoubleQuotedShellArgument(uniqueId), EscapeDoubleQuotedShellArgument(username), virtualIpAddress, password)
                .WithCorrelationInformation("GaldaRel: '" + HttpContext.TraceIdentifier + "'")
                .ExecuteAsync();
            
            result.LogResult(Logger);

            // The URL uses the unescaped username, e.g. the base URL followed by "/hm_a.b/".
            return new HomematicRemoteCreateProxyResultModel()
            {
                Url = Router.RouterConfiguration.HomematicRemoteBaseUrl + "/hm_" + username + "/",
                ExitCode = result.ExitCode,
                StdError = result.ProcessErrorConsole,
                StdOutput = result.ProcessOutputConsole,
                Error = result.Error,
            };
        }

        private static string EscapeDoubleQuotedShellArgument(string value)
        {
            // Backslashes are doubled first, so the backslashes added for the other characters are
            // not doubled again; e.g. a$b"c becomes a\$b\"c. These four characters are the ones a
            // POSIX shell still treats specially inside double quotes.
            return value.Replace("\\", "\\\\", StringComparison.Ordinal)
                        .Replace("\"", "\\\"", StringComparison.Ordinal)
                        .Replace("`", "\\`", StringComparison.Ordinal)
                        .Replace("$", "\\$", StringComparison.Ordinal);
        }
    }
}
