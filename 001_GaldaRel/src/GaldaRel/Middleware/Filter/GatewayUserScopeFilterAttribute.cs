/*
 * Action filter that ties a request to a gateway user. It requires a non-empty GW-USER header and
 * fills the request-scoped IHConnectScope with that username, a user-scope flag and this
 * attribute's GatewayMode. It then publishes the scope in HttpContext.Items for GatewayScope(). In
 * modes other than Required and NotEvaluated, it resolves the gateway right away and returns 404
 * if none is available.
 */
using GaldaRel.HttpFilter;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using GaldaRel.Middleware.Interfaces;

#nullable enable

namespace GaldaRel.Middleware.Filter
{
    public class GatewayUserScopeFilterAttribute : ActionFilterAttribute
    {
        #region Properties

        public RequestGatewayMode GatewayMode { get; set; }

        #endregion

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var http = context.HttpContext;
            // Setting context.Result short-circuits the pipeline, so a missing or empty header
            // yields 400 and the action never runs.
            if (!http.Request.Headers.TryGetValue("GW-USER", out var username) || string.IsNullOrEmpty(username))
            {
                context.Result = new BadRequestObjectResult("Endpoint is configured to have a user context, which was not passed with the current request");
                return;
            }

            var scope = http.RequestServices.GetRequiredService<IHConnectScope>();
            scope.Username = username!;
            scope.HasUserScope = true;            
            scope.WithGatewayMode(GatewayMode);                      

            // Items.Add throws if the key already exists, for example if this filter runs twice
            // for the same request.
            http.Items.Add("GatewayUserScope", scope);

            switch (this.GatewayMode)
            {
                case RequestGatewayMode.Required:
                case RequestGatewayMode.NotEvaluated:
                    return; // We will handle gateway in deeper process here
                default: break;
            }

            // Router failures are swallowed here, and GatewayCheckOnly turns any remaining
            // exception into null, so every failure ends as the 404 result naming the user.
            scope.InitializeGatewayValue();

            if (scope.GatewayCheckOnly == null)
            {
                context.Result = new NotFoundObjectResult($"Die Homematic CCU Zentrale des Benutzers '{username}' ist zur Zeit nicht verbunden");
            }            
        }
    }
}
