/*
 * Builds MVC action filters from dependency injection on demand. MVC calls CreateInstance, which
 * resolves ServiceType from the request's service provider and checks that it implements
 * IEncryptedTransferObjectActionFilter. It then copies this attribute's ModelType and GatewayMode
 * onto that instance and returns it as the filter. This lets one filter service be configured per
 * action through attribute arguments.
 */
using System;

using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace GaldaRel.HttpFilter
{
    public class HConnectServiceFilterAttribute : Attribute, IFilterFactory, IFilterMetadata, IOrderedFilter
    {
        /// <summary>
        /// actionFilterType is the DI service to resolve; modelType and gatewayMode are handed to
        /// that service each time an instance is created, and gatewayMode defaults to Required.
        /// </summary>
        public HConnectServiceFilterAttribute(Type actionFilterType, Type modelType, RequestGatewayMode gatewayMode = RequestGatewayMode.Required)
        {
            this.ServiceType = actionFilterType;
            this.ModelType = modelType;
            this.GatewayMode = gatewayMode;
        }

        public Type ServiceType { get; }

        public Type ModelType { get; }

        public RequestGatewayMode GatewayMode { get; set; }

        /// <summary>
        /// MVC sorts filters by this value; it is 0 unless set.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// GetRequiredService throws if ServiceType is not registered. Either failed cast throws
        /// InvalidOperationException, so only a service implementing both interfaces is returned,
        /// with ModelType and GatewayMode already assigned.
        /// </summary>
        public IFilterMetadata CreateInstance(IServiceProvider serviceProvider)
        {
            var service = serviceProvider.GetRequiredService(ServiceType);
            var requestActionFilter = service as IEncryptedTransferObjectActionFilter;
            if (requestActionFilter == null)
            {
                throw new InvalidOperationException("Type " + typeof(Microsoft.AspNetCore.Mvc.ServiceFilterAttribute).Name + " must implement filter " + nameof(IEncryptedTransferObjectActionFilter));
            }

            requestActionFilter.ModelType = ModelType;
            requestActionFilter.GatewayMode = GatewayMode;

            var filter = service as IFilterMetadata;
            if (filter == null)
            {
                throw new InvalidOperationException("Type " + typeof(Microsoft.AspNetCore.Mvc.ServiceFilterAttribute).Name + " must implement filter " + typeof(IFilterMetadata).Name);
            }

            return filter;
        }

        /// <summary>
        /// Getter-only with no initializer, so this is always false; MVC then does not cache the
        /// filter and calls CreateInstance again for each request.
        /// </summary>
        public bool IsReusable { get; }
    }
}
