/*
 * Returns the gateway scope that GatewayUserScopeFilterAttribute stores in HttpContext.Items under
 * "GatewayUserScope", reaching the current request through IHttpContextAccessor. An
 * InvalidOperationException is thrown when there is no current HttpContext, when the entry is
 * missing or null, or when it is not an IHConnectScope. It can therefore be used only inside a
 * request whose action ran that filter.
 */
using GaldaRel.Middleware.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;


#nullable enable

namespace GaldaRel.Middleware.Extensions
{
    public static class GatewayScopeExtensions
    {
        public static IHConnectScope GatewayScope(this IServiceProvider provider)
        {
            var httpAccessor = provider.GetRequiredService<IHttpContextAccessor>();            
            var http = httpAccessor.HttpContext;
            if (http == null)
            {
                throw new InvalidOperationException("A gateway scope is not available without a current http context");
            }

            if (!http.Items.TryGetValue("GatewayUserScope", out var scopeValue) || scopeValue == null)
            {
                throw new InvalidOperationException("The current http context has no gateway scope");
            }

            var scope = scopeValue as IHConnectScope;
            if (scope == null)
            {
                throw new InvalidOperationException("The gateway scope of the current http context is invalid");
            }

            return scope;
        }
    }
}
