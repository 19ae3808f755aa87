/*
 * Serves as an abstract MVC controller base: it resolves router, backend, logging, lifetime and
 * scope services lazily from the injected service provider and holds per-request state that
 * internal setters fill in. SetUsername, SetGateway, SetModel and EncryptModelResult record the
 * user, the gateway, the bound model and an encryption flag. Derived controllers read these back
 * through Logger, Gateway, GetModel and EncryptModelResultFlag. When GatewayMode is OnDemand, the
 * Gateway getter looks up the user's gateway through the router on first use. The logging helpers
 * and ContextLogger all write through Logger, whose category depends on whether SetUsername ran
 * before Logger was first read.
 */
using Microsoft.AspNetCore.Mvc;
using GaldaRel.Homematic.Api;
using GaldaRel.HttpFilter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GaldaRel.Middleware.Interfaces;
using GaldaRel.Models.ClientLog;
using GaldaRel.NetConfig.Interfaces;

namespace GaldaRel.Controllers.Base;

public abstract class BaseController :
    Controller
{
    /// <summary>
    /// Only OnDemand lets the Gateway getter fetch a gateway from the router; in any other mode it
    /// returns whatever SetGateway stored, possibly null.
    /// </summary>
    public RequestGatewayMode GatewayMode { get; set; }

    public IHConnectRouter Router => RouterInitializer.Value;

    public IHConnectBackend Backend => BackendInitializer.Value;

    /// <summary>
    /// Starts false and only EncryptModelResult changes it, always to true; nothing in this class
    /// resets it.
    /// </summary>
    public bool EncryptModelResultFlag { get; private set; }

    private ILogger LoggerWithUserName { get; set; }

    private ILogger CreatedLogger { get; set; }

    private ILoggerFactory LoggerFactory => LoggerFactoryInitializer.Value;

    private object Model { get; set; }

    private string Controllername { get; set; }

    private string Username { get; set; }

    private readonly Lazy<IHConnectRouter> RouterInitializer;

    private readonly Lazy<ILoggerFactory> LoggerFactoryInitializer;

    private readonly Lazy<ILogger> LoggerInitializer;

    private readonly Lazy<IHConnectBackend> BackendInitializer;

    private readonly Lazy<IHostApplicationLifetime> ApplicationLifetimeInitializer;

    /// <summary>
    /// Lazy initialization of the request context logger
    /// </summary>
    private readonly Lazy<RequestContextLogger> RequestContextLoggerInitializer;

    private IGaldaRelClientLog _clientLog;

    private ICcuGateway _gateway;

    protected IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// Resolved on first access and cached in _clientLog for the rest of the controller's life.
    /// </summary>
    protected IGaldaRelClientLog ClientLog => _clientLog ?? (_clientLog = ServiceProvider.GetRequiredService<IGaldaRelClientLog>());

    protected IHConnectScope Scope => HConnectScopeInitializer.Value;

    private readonly Lazy<IHConnectScope> HConnectScopeInitializer;


    protected BaseController(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

        // When the resolved scope has no user scope, Scope yields null instead of the scope, so
        // callers must check for null.
        HConnectScopeInitializer = new Lazy<IHConnectScope>(() =>
        {
            var scope = ServiceProvider.GetRequiredService<IHConnectScope>();

            return scope.HasUserScope ? scope : null;
        });

        RouterInitializer = new Lazy<IHConnectRouter>(() => ServiceProvider.GetRequiredService<IHConnectRouter>());
        LoggerFactoryInitializer = new Lazy<ILoggerFactory>(() => ServiceProvider.GetRequiredService<ILoggerFactory>());
        BackendInitializer = new Lazy<IHConnectBackend>(() => ServiceProvider.GetRequiredService<IHConnectBackend>());
        ApplicationLifetimeInitializer = new Lazy<IHostApplicationLifetime>(() => ServiceProvider.GetRequiredService<IHostApplicationLifetime>());

        // Captures the trace identifier and whatever Logger returns at the moment of first access,
        // so a SetUsername call after that does not change the logger ContextLogger uses.
        RequestContextLoggerInitializer = new Lazy<RequestContextLogger>(() => new RequestContextLogger(Request.HttpContext.TraceIdentifier, Logger));
        // The category falls back from Username to Controllername to "GaldaRel.BaseController".
        // The Lazy caches the logger, so it reflects the values present when Logger is first read
        // without SetUsername having run.
        LoggerInitializer = new Lazy<ILogger>(() =>
        {
            var name = string.IsNullOrEmpty(Username) ? (string.IsNullOrEmpty(Controllername) ? $"{nameof(GaldaRel)}.{nameof(BaseController)}" : Controllername) : Username;
            return LoggerFactory.CreateLogger(name);
        });
    }

    /// <summary>
    /// Replaces the logger with one whose category is "controllerName:username", for example
    /// "Devices:user1". Username is also the account used for on-demand gateway lookup.
    /// </summary>
    internal void SetUsername(string controllerName, string username)
    {
        Username = username;
        Controllername = controllerName;
        Logger = LoggerFactory.CreateLogger(controllerName + ":" + username);
    }

    internal void SetGateway(ICcuGateway gateway)
    {
        Gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
    }

    internal void SetModel(object model)
    {
        Model = model;
    }

    internal void EncryptModelResult()
    {
        EncryptModelResultFlag = true;
    }

    protected ICcuGateway Gateway
    {
        get
        {
            // A cached gateway, whether it came from SetGateway or from an earlier lookup, is
            // returned regardless of mode.
            if (_gateway != null)
            {
                return _gateway;
            }

            // Outside OnDemand mode no lookup happens, so the result is null unless SetGateway ran
            // first.
            if (GatewayMode != RequestGatewayMode.OnDemand)
            {
                return _gateway;
            }

            // The lookup uses the Username recorded by SetUsername. If the router throws, the
            // failure is logged with the request's trace id and client address, then rethrown as
            // ArgumentNullException.
            try
            {
                _gateway = Router.GetGateway(Username);
            }
            catch (Exception e)
            {
                LogCurrentRequestAsError("SetGateway failed", $"Gateway of Router could not be used. Gateway for account '{Username}' is missing: {e.Message}");
                throw new ArgumentNullException(nameof(Gateway), $"Gateway of Router could not be used. Gateway for account '{Username}' is missing: {e.Message}");
            }

            // A successful lookup is cached in _gateway, so later reads do not call the router
            // again; a null result is logged and thrown like a router failure.
            if (_gateway != null)
            {
                return _gateway;
            }

            LogCurrentRequestAsError("SetGateway failed", $"Gateway of Router could not be used. Gateway for account '{Username}' could not be found");
            throw new ArgumentNullException(nameof(Gateway),$"Gateway of Router could not be used. Gateway for account '{Username}' could not be found");

        }
        private set => _gateway = value;
    }


    protected IHostApplicationLifetime ApplicationLifetime => ApplicationLifetimeInitializer.Value;

    /// <summary>
    /// This logger composes log messages:
    /// [TraceIdentifier] ControllerName:Username Message
    /// </summary>
    protected RequestContextLogger ContextLogger => RequestContextLoggerInitializer.Value;

    /// <summary>
    /// Prefers the logger set by SetUsername, then the lazily created fallback; CreatedLogger keeps
    /// the fallback so it is built only once.
    /// </summary>
    protected ILogger Logger
    {
        get
        {
            if (LoggerWithUserName != null)
            {
                return LoggerWithUserName;
            }

            if (CreatedLogger != null)
            {
                return CreatedLogger;
            }

            CreatedLogger = LoggerInitializer.Value;
            return CreatedLogger;
        }
        private set => LoggerWithUserName = value;
    }

    internal ILogger GetLogger()
    {
        return Logger;
    }

    /// <summary>
    /// Writes three error entries that share the request trace identifier: the header, the content,
    /// and the client's remote address and port.
    /// </summary>
    internal void LogCurrentRequestAsError(string headerMessage, string contentMessage)
    {
        var traceIdentifier = HttpContext.TraceIdentifier;
        var connectionInfo = HttpContext.Connection;

        Logger.LogError("{Id}: {HeaderMessage}", traceIdentifier, headerMessage);
        Logger.LogError("{Id}: {ContentMessage}", traceIdentifier, contentMessage);
        Logger.LogError("{Id}: Client ==> {ConnectionRemoteIpAddress}:{ConnectionRemotePort}", traceIdentifier, connectionInfo.RemoteIpAddress, connectionInfo.RemotePort);
    }

    /// <summary>
    /// Null or empty messages are dropped silently; each of the level helpers below uses the same
    /// guard.
    /// </summary>
    protected void LogInformation(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogInformation(message, parameter);
    }

    protected void LogDebug(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogDebug(message, parameter);
    }

    protected void LogError(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogError(message, parameter);
    }

    protected void LogWarning(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogWarning(message, parameter);
    }

    protected void LogCritical(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogCritical(message, parameter);
    }

    protected void LogTrace(string message, params object[] parameter)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        Logger.LogTrace(message, parameter);
    }

    /// <summary>
    /// An unchecked cast of the object stored by SetModel. A mismatched type throws
    /// InvalidCastException, and a null model yields null for reference types but throws for value
    /// types.
    /// </summary>
    protected TModel GetModel<TModel>()
    {
        return (TModel)Model;
    }
}
