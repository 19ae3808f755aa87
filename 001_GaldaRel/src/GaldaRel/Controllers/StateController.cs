/*
 * Exposes a ping endpoint and an endpoint that runs a configured external command to produce a
 * license PDF, then streams the file it expects under /app/documents. The router supplies the
 * command and its working directory, and the logger records the command's output when it fails.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GaldaRel.NetConfig.Interfaces;

namespace GaldaRel.Controllers;

public class StateController : Controller
{
    private IHConnectRouter Router { get; }

    private ILogger Logger { get; }

    public StateController(IServiceProvider serviceProvider)
    {
        Router = serviceProvider.GetRequiredService<IHConnectRouter>();
        Logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
    }

    public ActionResult Ping()
    {
        return Ok();
    }

    [HttpGet]
    public IActionResult GenerateLicensePdf(string paypalPaymentId, string temporaryAccessToken, int userId)
    {
        var commandOutput = new List<string>();
        var commandError = new List<string>();
        int exitCode;

        using (var process = new Process())
        {
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = Router.RouterConfiguration.WkHtmlToxPath;
            process.StartInfo.FileName = Router.RouterConfiguration.CreateLicensePdfCommand;
            // Arguments are passed as separate list entries in a fixed order: payment id, access
            // token, user id. Null strings become empty arguments.
            process.StartInfo.ArgumentList.Add(paypalPaymentId ?? string.Empty);
            process.StartInfo.ArgumentList.Add(temporaryAccessToken ?? string.Empty);
            process.StartInfo.ArgumentList.Add(userId.ToString());
            
            // Each line from stdout and stderr is appended asynchronously. The final event of each
            // stream carries null Data, which string.Join later renders as an empty line.
            process.OutputDataReceived += (_, args) => commandOutput.Add(args.Data);
            process.ErrorDataReceived += (_, args) => commandError.Add(args.Data);

			process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
			// Waiting without a timeout also waits for the redirected streams to finish, so both
			// lists are complete before the exit code is checked.
			process.WaitForExit();
            exitCode = process.ExitCode;
		}

        if (exitCode != 0)
        {
            Logger.LogError("Unable to create license pdf.{NewLine1}Command output:{Output}{NewLine2}Error output:{Error}", Environment.NewLine, string.Join(Environment.NewLine, commandOutput), Environment.NewLine, string.Join(Environment.NewLine, commandError));
            return BadRequest($"Create license pdf failed with exit code {exitCode}");
        }

        // The path is built from the payment id: for example, id "P1" gives
        // "/app/documents/P1.pdf". The same path is sent as the download file name.
        var filePath = "/app/documents/" + paypalPaymentId + ".pdf";

        if (!System.IO.File.Exists(filePath))
        {
            return BadRequest("License file not found at '" + filePath + "'");
        }

        FileStream fs = new FileStream(filePath, FileMode.Open);
        return File(fs, "application/octet-stream", filePath);
    }
}
