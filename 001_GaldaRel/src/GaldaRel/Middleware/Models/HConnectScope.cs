/*
 * Request-scoped state for one gateway user, registered as scoped for IHConnectScope.
 * GatewayUserScopeFilterAttribute sets Username, HasUserScope and the mode. Gateway then yields
 * the user's gateway through the router, which is resolved lazily. Gateway throws
 * HConnectRequestException when no gateway is available, while GatewayCheckOnly and
 * IsGatewayInitialized turn that into null or false. In OnDemand mode the first read of Gateway
 * resolves and caches the value. InitializeGatewayValue pre-fetches it and ignores failures.
 */
using System;

using GaldaRel.NetConfig.Interfaces;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;

using Microsoft.Extensions.Logging;

using GaldaRel.HttpFilter;
using GaldaRel.Middleware.Interfaces;

#nullable enable

namespace GaldaRel.Middleware.Models
{
    [AutoRegisterScoped(typeof(IHConnectScope))]
    internal class HConnectScope : BaseDiServiceLoggable, IHConnectScope
    {
        #region Properties

        /// <summary>
        /// Changed only through WithGatewayMode; it decides whether Gateway may call the router.
        /// </summary>
        private RequestGatewayMode GatewayMode { get; set; }

        [ResolveLazy]
        private IHConnectRouter Router => LazyResolver<IHConnectRouter>().Value;

        public bool HasUserScope { get; set; }

        public string? Username { get; set; }

        /// <summary>
        /// Cache filled by InitializeGatewayValue or by the first OnDemand read of Gateway; it
        /// stays null after a failed lookup.
        /// </summary>
        private Homematic.Api.ICcuGateway? _gateway;
        /// <summary>
        /// Reads through GatewayCheckOnly, so in OnDemand mode this call can itself trigger the
        /// router lookup and its error logging.
        /// </summary>
        public bool IsGatewayInitialized(out Homematic.Api.ICcuGateway? gateway)
        {
            try
            {
                gateway = GatewayCheckOnly;
                return gateway != null;
            }
            catch (Exception)
            {
                gateway = null;
                return false;
            }
        }

        /// <summary>
        /// Catches every exception from Gateway and returns null instead.
        /// </summary>
        public Homematic.Api.ICcuGateway? GatewayCheckOnly
        {
            get
            {
                try
                {
                    return Gateway;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public Homematic.Api.ICcuGateway Gateway
        {
            get
            {
                // Only in OnDemand mode with an empty cache is the router asked. A router
                // exception is logged and replaced by GatewayNotConnected without the inner
                // exception, and a null result also throws.
                if (_gateway == null && GatewayMode == RequestGatewayMode.OnDemand)
                {
                    try
                    {
                        _gateway = Router.GetGateway(Username!);
                    }
                    catch (Exception ex)
                    {
                        this.Logger.LogError("Unable to handle gateway request for account '{Account}'. The gateway could not be resolved: {Error}", this.Username, ex.Message);
                        throw new HConnectRequestException(HConnectRequestExceptionType.GatewayNotConnected, "Gateway could not be resolved");
                    }

                    if (_gateway == null)
                    {
                        this.Logger.LogError("Unable to handle gateway request for account '{Account}'. The gateway could not be found", this.Username);
                        throw new HConnectRequestException(HConnectRequestExceptionType.GatewayNotConnected, "Gateway could not be found");
                    }

                    return _gateway;
                }

                // Outside OnDemand, no lookup happens here; only a value already stored by
                // InitializeGatewayValue is returned, and otherwise this throws.
                if (_gateway == null)
                {
                    throw new HConnectRequestException(HConnectRequestExceptionType.GatewayNotConnected, "Gateway not connected");
                }

                return _gateway;                

            }
            private set => _gateway = value;
        }

        /// <summary>
        /// Returns the same instance so the call can be chained.
        /// </summary>
        public IHConnectScope WithGatewayMode(RequestGatewayMode mode)
        {
            this.GatewayMode = mode;
            return this;
        }

        /// <summary>
        /// Required and NotEvaluated return before any lookup. For other modes, router exceptions
        /// are swallowed, so _gateway may stay null, and a null from the router is stored as-is.
        /// </summary>
        public void InitializeGatewayValue()
        {
            switch (this.GatewayMode)
            {
                case RequestGatewayMode.Required:
                case RequestGatewayMode.NotEvaluated:
                    return; // Not evaluated yet
                default: break;
            }

            try
            {
                this.Gateway = this.Router.GetGateway(Username!);
            }
            catch (Exception) { }
        }

        #endregion
        #region Constructor

        public HConnectScope(IServiceProvider serviceProvider) : base(serviceProvider) { }

        #endregion
    }
}
