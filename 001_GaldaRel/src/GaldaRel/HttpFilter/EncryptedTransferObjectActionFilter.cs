/*
 * An MVC action filter that, before the action, decrypts the request's encrypted transfer object
 * with the configured key into ModelType and hands model, gateway mode and username to a
 * BaseController. With gateway mode Required it also resolves the user's CCU gateway through the
 * controller's router. A missing object or a failed decryption ends the request with 400, a
 * missing gateway with 404. After the action, a ContentResult from a controller with
 * EncryptModelResultFlag set is encrypted for the same user and returned as JSON. Username lives
 * in a field between the two callbacks, so one instance belongs to one request.
 */
using System;
using System.Linq;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.Encryption;
using GaldaRel.Controllers.Base;
using GaldaRel.Homematic.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaRel.HttpFilter;

/// <summary>
/// Decrypts the transfer object of a request into its model, sets user and gateway, encrypts the result.
/// </summary>
[AutoRegisterTransient]
public class EncryptedTransferObjectActionFilter : IEncryptedTransferObjectActionFilter, IActionFilter
{
    private IConfiguration Configuration { get; }

    private ILogger Logger { get; }

    /// <summary>
    /// Set before the action and read after it, so the response is encrypted for the user who sent
    /// the request.
    /// </summary>
    private string Username { get; set; }

    /// <inheritdoc />
    public Type ModelType { get; set; }

    /// <inheritdoc />
    public RequestGatewayMode GatewayMode { get; set; }

    /// <summary>
    /// Read from configuration on every access; the same key decrypts requests and encrypts
    /// responses.
    /// </summary>
    private string Key => Configuration["Encryption:TransferObjectKey"];

    public EncryptedTransferObjectActionFilter(IServiceProvider serviceProvider)
    {
        Configuration = serviceProvider.GetRequiredService<IConfiguration>();
        Logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger<EncryptedTransferObjectActionFilter>();
    }

    public void OnActionExecuting(ActionExecutingContext context)
    {
        // Thrown instead of setting a result: using the filter on another controller is a setup
        // error, not a bad request.
        if (context.Controller is not BaseController controller)
        {
            throw new InvalidOperationException(nameof(EncryptedTransferObjectActionFilter) + " is only usable with controllers deriving from " + nameof(BaseController));
        }

        // Only the first EncryptedTransferObject among the action arguments is used.
        EncryptedTransferObject transferObject = context.ActionArguments.Values.OfType<EncryptedTransferObject>().FirstOrDefault();
        if (transferObject == null)
        {
            context.Result = new BadRequestObjectResult("Die Anfrage enthält kein verschlüsseltes Objekt");
            return;
        }

        object model;
        try
        {
            model = transferObject.Decrypt(Key, ModelType);
        }
        catch (Exception e)
        {
            // Only the message is logged; the exception and a null result both lead to the same
            // 400 below.
            Logger.LogWarning("{Id}: The transfer object of '{User}' could not be decrypted into '{Model}': {Error}", context.HttpContext.TraceIdentifier, transferObject.Username, ModelType?.Name, e.Message);
            model = null;
        }

        if (model == null)
        {
            context.Result = new BadRequestObjectResult("Die Anfrage konnte nicht entschlüsselt werden");
            return;
        }

        Username = transferObject.Username;

        controller.SetModel(model);
        controller.GatewayMode = GatewayMode;
        // The route's controller name labels the request, with the controller type name as
        // fallback.
        controller.SetUsername(context.RouteData.Values["controller"]?.ToString() ?? controller.GetType().Name, Username);

        if (GatewayMode != RequestGatewayMode.Required)
        {
            return; // NotNeeded: no gateway; OnDemand: the controller resolves it when used
        }

        ICcuGateway gateway = null;
        try
        {
            // An empty username skips the lookup; a throwing lookup is logged and treated like a
            // missing gateway.
            gateway = string.IsNullOrEmpty(Username) ? null : controller.Router.GetGateway(Username);
        }
        catch (Exception e)
        {
            Logger.LogWarning("{Id}: The gateway of '{User}' could not be resolved: {Error}", context.HttpContext.TraceIdentifier, Username, e.Message);
        }

        if (gateway == null)
        {
            // The controller logs the failed request before the 404 short-circuits the action.
            controller.LogCurrentRequestAsError("SetGateway failed", $"Gateway of Router could not be used. Gateway for account '{Username}' could not be found");
            context.Result = new NotFoundObjectResult($"Die Homematic CCU Zentrale des Benutzers '{Username}' ist zur Zeit nicht verbunden");
            return;
        }

        controller.SetGateway(gateway);
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        // Both must hold: the controller asked for encryption and the action produced a
        // ContentResult; other results pass through unchanged.
        if (context.Controller is not BaseController { EncryptModelResultFlag: true } || context.Result is not ContentResult contentResult)
        {
            return;
        }

        // The whole content string is encrypted and the wrapper serialized without indentation, so
        // the content type becomes JSON.
        contentResult.Content = JsonConvert.SerializeObject(EncryptedTransferObject.Encrypt(contentResult.Content, Key, Username), Formatting.None);
        contentResult.ContentType = "application/json";
    }
}
