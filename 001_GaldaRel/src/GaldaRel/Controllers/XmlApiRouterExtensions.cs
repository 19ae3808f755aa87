/*
 * Resolves the scoped IXmlApiRouter and binds it to a user through ForUser; for an unknown user,
 * the later authorization call throws.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.Controllers
{
    public static class XmlApiRouterExtensions
    {
        public static IXmlApiRouter XmlApiRouter(this IServiceProvider serviceProvider, string username)
        {
            return serviceProvider.GetRequiredService<IXmlApiRouter>().ForUser(username);
        }
    }
}
