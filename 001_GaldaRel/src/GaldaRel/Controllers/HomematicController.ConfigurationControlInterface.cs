/*
 * Handles two server-side configuration-control actions. One logs the server's reason and asks the
 * host to shut down. The other fills placeholders in server-supplied config text, writes it to
 * disk and marks the server-managed config as received. Both call EncryptModelResult before
 * building an "OK" result and returning it as compact JSON.
 */
using GaldaRel.Enums;
using GaldaRel.Models.Controller;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GaldaRel.Controllers
{
    public partial class HomematicController 
    {
        private IActionResult ConfigurationControl_Terminate(ConfigurationActionRequestModel model)
        {
            LogCurrentRequestAsError("The server requested the application to terminate due to an error:", 
                                     model.Parameter);

            // StopApplication only signals the host to begin shutting down, so the method keeps
            // running and the "OK" reply is still returned to the caller.
            ApplicationLifetime.StopApplication();

            EncryptModelResult();
            var modelResult = new ConfigurationControlResult<string>("OK");
            return Content(JsonConvert.SerializeObject(modelResult, Formatting.None));
        }

        private async Task<IActionResult> ConfigurationControl_UpdateConfig(ConfigurationActionRequestModel model)
        {
            // Each literal placeholder is replaced everywhere it appears; e.g.
            // "host={HomematicVPNAddress}" becomes "host=" followed by the configured Homematic
            // hostname.
            string adjustedConfig = model.Parameter.Replace("{PASSWORD}", Gateway.AccountSecret)
                                                   .Replace("{HomematicVPNAddress}", Gateway.ClientConfiguration.HomematicHostname);

            // A non-empty runtime config filename takes precedence; otherwise the default config
            // file is overwritten.
            string filename = string.IsNullOrEmpty(Gateway.RuntimeConfigFilename) ? Gateway.ConfigFilename
                                                                                  : Gateway.RuntimeConfigFilename;

            await System.IO.File.WriteAllTextAsync(filename, adjustedConfig);
            // The flag is set only after the write completes, so a failed write leaves it
            // unchanged.
            Backend.InitialServerManagedConfigRetrieved = true;
            
            EncryptModelResult();
            var modelResult = new ConfigurationControlResult<string>("OK");
            return Content(JsonConvert.SerializeObject(modelResult, Formatting.None));
        }
    }
}
