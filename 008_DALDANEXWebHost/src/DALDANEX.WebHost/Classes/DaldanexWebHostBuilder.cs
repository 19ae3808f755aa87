/*
 * Wraps an ASP.NET Core WebApplicationBuilder behind a fluent API that registers services,
 * authentication, certificates and middleware, then builds and configures the request pipeline.
 * CreateBuilder is the only way to get an instance, and the chained methods fill the shared
 * service collection and a few private fields (certificate, token section name, default scheme,
 * middleware list). BuildApp reads those fields to set up Kestrel, builds the WebApplication, and
 * adds middleware in a fixed order. It returns a WebAppConfigurator, and after that the methods
 * that need the built application (IncludeRoutedMiddlewares, GetApplicationServiceProvider) can be
 * used. JWT lifetime checks go through a static validator that lets tokens with an
 * InfiniteLifetime role pass and logs through the logger BuildApp publishes.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DALDANEX.DependencyInjection.ApplicationAlive;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.Localization.Extensions;
using DALDANEX.Logging.Extensions;
using DALDANEX.Security.Extensions;
using DALDANEX.Security.Interfaces;
using DALDANEX.WebHost.Interfaces;
using DALDANEX.WebHost.Models;
using DALDANEX.WebHost.SetupOptions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using OpenTelemetry;
using OpenTelemetry.Metrics;
using Serilog;
using Swashbuckle.AspNetCore.SwaggerGen;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using IPNetwork = Microsoft.AspNetCore.HttpOverrides.IPNetwork;

namespace DALDANEX.WebHost.Classes;

/// <summary>
/// Wrapper class to make configuration and startup of an webhost uniform
/// </summary>
public class DaldanexWebHostBuilder
{
    /// <summary>
    /// Callback handed the live service collection and current configuration by AddCustomServices;
    /// its return value is ignored there.
    /// </summary>
    public delegate IServiceCollection CustomServicesDelegate(
        IServiceCollection services,
        IConfiguration configuration);

    /// <summary>
    /// Set once by CreateBuilder; every service registration goes into its Services collection
    /// until BuildApp calls Build.
    /// </summary>
    private WebApplicationBuilder WebApplicationBuilder { get; init; } = default!;
    /// <summary>
    /// Stays unassigned until BuildApp, so members that read it only work after BuildApp has run.
    /// </summary>
    private WebApplication WebApplication { get; set; } = default!;
    /// <summary>
    /// Kept from AddJwtBearerAuthentication so the cookie and bearer schemes are added to the same
    /// authentication builder.
    /// </summary>
    private AuthenticationBuilder? AuthenticationBuilder { get; set; }

    /// <summary>
    /// Name of the token configuration section
    /// </summary>
    private string TokenConfigurationSectionName { get; set; } = "";

    /// <summary>
    /// The logger instance to be sued during application startup
    /// </summary>
    private ILogger Logger { get; set; } = default!;

    /// <summary>
    /// The configured default authentication scheme
    /// </summary>
    private string? DefaultAuthenticationScheme { get; set; }

    /// <summary>
    /// Configured certificate
    /// </summary>
    private X509Certificate2? ApplicationCertificate { get; set; }

    /// <summary>
    /// Forwards to the underlying builder's collection, so registrations made here and through any
    /// other route land in one container.
    /// </summary>
    public IServiceCollection Services
        => WebApplicationBuilder.Services;

    /// <summary>
    /// Application configuration
    /// </summary>
    public IConfiguration Configuration { get; private set; } = default!;

    /// <summary>
    /// The type of the application token service if configured
    /// </summary>
    public Type? ApplicationTokenServiceType { get; private set; }

    /// <summary>
    /// Holds the list of registered configurable middleware
    /// </summary>
    private List<(Type Type, bool Routed, object[] arguments)> RegisteredMiddleware { get; } = [];

    /// <summary>
    /// Base constructor
    /// </summary>
    private DaldanexWebHostBuilder()
    { }

    /// <summary>
    /// Create self signed certificate
    /// </summary>
    /// <param name="commonName">Common name of the certificate</param>
    /// <returns></returns>
    private static X509Certificate2 CreateSelfSignedCertificate(string commonName)
    {
        // The random password only protects the in-memory PFX round trip below and is not kept
        // anywhere.
        var password = Guid.NewGuid().ToString();
        var hashAlgorithm = HashAlgorithmName.SHA256;

        // Disposing the RSA key at scope end is fine because the returned certificate is
        // re-imported from exported PFX bytes that carry their own copy of the key.
        using var rsa = RSA.Create(2048);

        // The subject is built by plain concatenation, so a commonName of "localhost" gives the
        // subject "cn=localhost".
        var request = new CertificateRequest(
            "cn=" + commonName,
            rsa,
            hashAlgorithm,
            RSASignaturePadding.Pkcs1);

        // Marked non-critical (false); the key may be used for encipherment and digital
        // signatures.
        request.CertificateExtensions.Add(
            new X509KeyUsageExtension(
                X509KeyUsageFlags.DataEncipherment
                | X509KeyUsageFlags.KeyEncipherment
                | X509KeyUsageFlags.DigitalSignature,
                false));

        // Adds one enhanced key usage OID, also non-critical.
        request.CertificateExtensions.Add(
            new X509EnhancedKeyUsageExtension(
                [new Oid("1.3.6.1.5.5.7.3.1")], false));

        // Valid from one day in the past, which absorbs small clock differences, to five years
        // ahead of now.
        var certificate = request.CreateSelfSigned(
            DateTimeOffset.Now.AddDays(-1),
            DateTimeOffset.Now.AddYears(5));

        // Exporting to PFX and importing again gives a certificate whose private key is loaded
        // under the MachineKeySet storage flag rather than held only by the ephemeral request
        // object.
        return new X509Certificate2(certificate.Export(X509ContentType.Pfx, password), password, X509KeyStorageFlags.MachineKeySet);
    }

    /// <summary>
    /// Load certificate from certificate file present in runtime directory
    /// </summary>
    /// <param name="certfilename">The certificate filename</param>
    /// <param name="password">The certificate password</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    private static X509Certificate2 LoadCertificate(string certfilename, string? password)
    {
        // An empty filename is rejected before any file system access.
        if (string.IsNullOrEmpty(certfilename))
        {
            throw new InvalidOperationException("No certificate filename set in configuration");
        }

        // Looks in a "Certificates" folder beside the assembly containing this class; a null
        // directory name falls back to a relative "Certificates" path.
        var certloc =
            Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
                "Certificates");

        // The three checks each throw InvalidOperationException with the path tried, so a startup
        // failure shows which step failed.
        if (!Directory.Exists(certloc))
        {
            throw new InvalidOperationException($"Unable to access certificate location '{certloc}'");
        }

        var certpath = Path.Combine(certloc, certfilename);

        if (!File.Exists(certpath))
        {
            throw new InvalidOperationException($"Unable to find certificate at '{certpath}'");
        }

        // Password-protected files use the two-argument constructor; a null or empty password
        // loads the file without one.
        if (!string.IsNullOrEmpty(password))
        {
            return new X509Certificate2(certpath, password);
        }

        return new X509Certificate2(certpath);
    }

    /// <summary>
    /// Normalises a role claim value into JSON array text for deserialising. Examples: null or ""
    /// gives "[]", "Admin" gives "[\"Admin\"]", and "[\"A\",\"B\"]" passes through unchanged
    /// because it already starts with '[' after trimming.
    /// </summary>
    private static string SafeConvertToArrayString(object sourceObject)
    {
        var source = sourceObject?.ToString() ?? "";

        if (string.IsNullOrEmpty(source))
        {
            return "[]";
        }

        if (source.Trim().StartsWith('['))
        {
            return source;
        }

        return $"[\"{source.Trim()}\"]";
    }
    
    /// <summary>
    /// Lifetime validator for tokens in general
    /// </summary>
    /// <param name="notbefore"></param>
    /// <param name="expires"></param>
    /// <param name="securitytoken"></param>
    /// <param name="validationparameters"></param>
    /// <returns></returns>
    private static bool SecurityTokenLifetimeValidator(
        DateTime? notbefore,
        DateTime? expires,
        SecurityToken securitytoken,
        TokenValidationParameters validationparameters)
    {
        // Newer handlers pass a JsonWebToken; rebuilding a JwtSecurityToken from its encoded text
        // lets the rest of the method treat both token kinds the same way.
        if (securitytoken is Microsoft.IdentityModel.JsonWebTokens.JsonWebToken jsonwebtoken) securitytoken = new JwtSecurityToken(jsonwebtoken.EncodedToken);
        // Any other token type is rejected. The raw text is logged only when the handler can write
        // it; a write failure leaves it empty.
        if (securitytoken is not JwtSecurityToken jwtsecuritytoken)
        {
            var logger = WebHostActivatedFeatures.ApplicationLogger;
            var tokenText = "";

            try
            {
#pragma warning disable IDE0018
                JwtSecurityTokenHandler handler = new();
#pragma warning restore IDE0018
                tokenText = handler.WriteToken(securitytoken);
            }
            catch (Exception)
            {
                // ignored
            }

            // Uses the logger that BuildApp publishes in WebHostActivatedFeatures, because this
            // static delegate has no instance logger.
            logger.LogError(
                "Unable to validate token lifetime. Passed security token is not a jwt security token. Raw token: '{Token}'",
                tokenText);

            // Returning false fails lifetime validation for the request, so the token is not
            // accepted.
            return false;
        }

        // When the token has claim 'roles' containing InfiniteLifetime 
        // the token is always valid lifetime wise

        if (
            jwtsecuritytoken.Claims.Where(c => c.Type.Equals(ClaimTypes.Role, StringComparison.OrdinalIgnoreCase))
            .SelectMany(i => JsonConvert.DeserializeObject<List<string>>(SafeConvertToArrayString(i.Value)) ?? [])
            .Distinct().ToList()
            .Contains(
                "InfiniteLifetime",
                StringComparer.OrdinalIgnoreCase))
        {
            // Role claims of the ClaimTypes.Role type (compared ignoring case) are each parsed as
            // a JSON array and merged, so both "InfiniteLifetime" and
            // "[\"User\",\"infinitelifetime\"]" match and bypass expiry checks. A value that does
            // not parse as JSON after wrapping throws here, outside the try below.
            return true;
        }

        // The clone drops this custom delegate, so the standard ValidateLifetime performs the
        // normal not-before/expiry checks instead of calling back into this method again.
        var validationparametersclone = validationparameters.Clone();
        validationparametersclone.LifetimeValidator = null;

        try
        {
            // Throws on any lifetime problem; reaching the next line means the token is currently
            // valid.
            Validators.ValidateLifetime(notbefore, expires, securitytoken, validationparametersclone);

            return true;
        }
        catch (Exception e)
        {
            var logger = WebHostActivatedFeatures.ApplicationLogger;

            // Expected lifetime failures are logged as warnings with only the message; anything
            // else is logged as an error with the full exception. Both cases return false.
            if (e is SecurityTokenExpiredException or SecurityTokenNotYetValidException or
                SecurityTokenNoExpirationException or
                SecurityTokenInvalidLifetimeException or ArgumentNullException)
            {
                logger.LogWarning("Lifetime validation of token failed: {Message}", e.Message);
            }
            else
            {
                logger.LogError(e, "Lifetime validation of token failed");
            }
        }

        return false;
    }

    /// <summary>
    /// Indicate routed middleware be included
    /// </summary>
    /// <returns></returns>
    public DaldanexWebHostBuilder IncludeRoutedMiddlewares()
    {
        // Needs WebApplication, so it works only after BuildApp. Routed entries are added in
        // registration order, and each call adds them again.
        RegisteredMiddleware.Where(m => m.Routed).ToList().ForEach(mw => WebApplication.UseMiddleware(mw.Type, mw.arguments));

        return this;
    }

    /// <summary>
    /// Add custom services
    /// </summary>
    /// <param name="delegate"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddCustomServices(CustomServicesDelegate @delegate)
    {
        // Runs at once against the current service collection and configuration, so it sees only
        // what has been registered so far.
        @delegate.Invoke(Services, Configuration);

        return this;
    }

    /// <summary>
    /// Add prometheus exports
    /// </summary>
    public DaldanexWebHostBuilder AddApplicationMetrics()
    {
        // Builds a standalone meter provider with the Prometheus exporter and registers that
        // instance as a singleton.
        var meterProvider =
            Sdk.CreateMeterProviderBuilder()
                .AddPrometheusExporter()
                .Build();

        if (meterProvider != null)
        {
            Services.AddSingleton(meterProvider);
        }

        return this;
    }

    /// <summary>
    /// Add serilog logging to webhost
    /// </summary>
    /// <param name="setupAction"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddSerilog(Action<SerilogOptions>? setupAction = null)
    {
        // A null setupAction is passed straight through to the library's UseSerilog.
        WebApplicationBuilder.UseSerilog(setupAction);

        return this;
    }

    /// <summary>
    /// Add a configuration hook
    /// </summary>
    /// <param name="configurationHook"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder ConfigurationHook(
        Action<IConfiguration, IServiceCollection, DaldanexWebHostBuilder>? configurationHook = null)
    {
        // A missing hook is a no-op, so callers can pass an optional hook without checking it
        // first.
        if (configurationHook == null)
        {
            return this;
        }

        // Passes this builder as well, so the hook can chain further builder calls.
        configurationHook.Invoke(Configuration, Services, this);

        return this;
    }

    /// <summary>
    /// Configure and use the security manager
    /// </summary>
    /// <param name="securityManager"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder UseSecurityManager(out ISecurityManager securityManager)
    {
        // The manager instance comes back through the out parameter, so callers can use it before
        // the container is built.
        Services.UseSecurityManager(out securityManager);

        return this;
    }

    /// <summary>
    /// Add a runtime configuration file
    /// </summary>
    /// <param name="path">The path on which to add the runtime configuration</param>
    /// <param name="filename">The name of the file to add</param>
    /// <param name="initialContent">The contents to add to the file</param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRuntimeConfiguration(string path, string filename, string initialContent)
    {
        // The file is overwritten with initialContent on every call, so earlier runtime changes to
        // it do not survive a restart.
        var fullname = Path.Combine(path, filename);

        File.WriteAllText(fullname, initialContent);

        // Registers the path with RuntimeEnvironment so the file can be located later.
        RuntimeEnvironment.WithRuntimeConfigurationFile(fullname);

        // Optional and reload-on-change, so later edits to the file are picked up while running.
        // Being added after the default sources, its keys win over theirs.
        WebApplicationBuilder.Configuration.AddJsonFile(fullname, true, true);

        return this;
    }

    /// <summary>
    /// Add a runtime configuration file in the executing assembly runtime path
    /// </summary>
    /// <param name="filename">The name of the file to add</param>
    /// <param name="initialContent">The contents to add to the file</param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRuntimeConfiguration(string filename, string initialContent)
    {
        // When reached through the shorter overloads, the calling assembly is the one containing
        // this class, so the file goes beside it.
        var path =
            Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

        // An assembly with no file location (for example one loaded from bytes) yields an empty
        // path; the working directory is used then.
        if (string.IsNullOrEmpty(path))
        {
            path = Directory.GetCurrentDirectory();
        }

        return AddRuntimeConfiguration(path, filename, initialContent);
    }

    /// <summary>
    /// Add runtime configuration on executing assembly path with default name 'appsettings.runtime.json' file
    /// </summary>
    /// <param name="initialContent">The contents to add to the file</param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRuntimeConfiguration(string initialContent)
    {
        // Keeps the default file name in one place for the shorter overloads.
        var filename = "appsettings.runtime.json";

        return AddRuntimeConfiguration(filename, initialContent);
    }

    /// <summary>
    /// Add runtime configuration on executing assembly path with default name 'appsettings.runtime.json' file and default content
    /// </summary>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRuntimeConfiguration()
    {
        // Add an empty appsettings.runtime.json

        return AddRuntimeConfiguration("{}");
    }

    /// <summary>
    /// Configures kestrel for certificate use
    /// </summary>
    /// <param name="certificate">The certificate configured for use</param>
    /// <param name="certificateConfigurationSectionName"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder UseCertificate(
        out X509Certificate2 certificate,
        string certificateConfigurationSectionName = "Certificate")
    {
        // Configuration here is still the builder's configuration, so this must run before
        // BuildApp for Kestrel to receive the certificate.
        var certificateSection
            = Configuration.GetSection(certificateConfigurationSectionName);

        // A missing section and a section that cannot bind each throw, so a misconfigured
        // certificate stops startup instead of serving without TLS.
        if (!certificateSection.Exists())
        {
            throw new InvalidOperationException(
                $"Certificate configuration section '{certificateConfigurationSectionName}' could not be found");
        }

        var configuration = certificateSection.Get<CertificateConfiguration>();

        if (configuration == null)
        {
            throw new InvalidOperationException(
                $"Unable to parse certificate configuration section '{certificateConfigurationSectionName}' to a valid certificate configuration");
        }

        // UseSelfSigned picks between generating a certificate for CommonName and loading
        // Filename/Password from the Certificates folder.
        ApplicationCertificate = configuration.UseSelfSigned
            ? CreateSelfSignedCertificate(configuration.CommonName)
            : LoadCertificate(configuration.Filename, configuration.Password);

        // The same instance is stored for BuildApp's Kestrel setup and handed back to the caller.
        certificate = ApplicationCertificate;

        return this;
    }

    /// <summary>
    /// Uses default setup or custom application setup when passed for the 
    /// application alive watchdog.
    /// </summary>
    /// <typeparam name="TApplicationPartsEnum"></typeparam>
    /// <returns></returns>
    public DaldanexWebHostBuilder WithApplicationAliveService<TApplicationPartsEnum>()
        where TApplicationPartsEnum : Enum
    {
        // Registration itself lives in the dependency injection library; this only forwards the
        // enum type.
        Services.WithApplicationAliveStatus<TApplicationPartsEnum>();

        return this;
    }

    /// <summary>
    /// Registers the standard localization services so IStringLocalizer can be resolved.
    /// </summary>
    public DaldanexWebHostBuilder Localizable()
    {
        Services.AddLocalization();

        return this;
    }

    /// <summary>
    /// Indicates if the application wants authorization within the application context based on a 'role' token claim
    /// and may include the application token service 
    /// </summary>
    /// <param name="defaultAuthenticationScheme"></param>
    /// <param name="setupAction"></param>
    /// <param name="withStartupToken"></param>
    /// <typeparam name="TPolicyEnum"></typeparam>
    /// <typeparam name="TRoleEnum"></typeparam>
    /// <returns></returns>
    public AuthorizationPolicyRepository<TPolicyEnum, TRoleEnum> AddPolicyAuthorization<TPolicyEnum, TRoleEnum>(
        string? defaultAuthenticationScheme = null,
        Action<PolicyOptions>? setupAction = null,
        (TRoleEnum[] RolesClaims, int ValidMinutes) withStartupToken = default)
        where TPolicyEnum : Enum
        where TRoleEnum : Enum
    {
        // Options wrap the service collection, and setupAction is applied at once, before the
        // token service factory later reads them.
        var options = new PolicyOptions(Services);

        if (setupAction != null)
        {
            setupAction(options);
        }

        // withStartupToken defaults to (null, 0); any role array or non-zero minutes turns on the
        // startup token and records the generic token service interface as the application token
        // service.
        if (withStartupToken.RolesClaims != null || withStartupToken.ValidMinutes != 0)
        {
            ApplicationTokenServiceType = typeof(ITokenService<TRoleEnum>);
        }

        // Stored for HasConfiguredDefaultAuthenticationScheme; null here means no scheme is
        // reported.
        DefaultAuthenticationScheme = defaultAuthenticationScheme;

        // The concrete service is registered separately so the interface factory below can resolve
        // it and set its properties before handing it out.
        Services.AddSingleton(typeof(TokenService<TRoleEnum>));

        Services.AddSingleton(
            typeof(ITokenService<TRoleEnum>),
            provider =>
            {
                // Runs once, on first resolution, because the registration is a singleton.
                // TokenConfigurationSectionName is read then, so a value set later by
                // AddJwtBearerAuthentication still reaches the service.
                var service = provider.GetRequiredService<TokenService<TRoleEnum>>();

                service.TokenConfigurationSectionName = TokenConfigurationSectionName;
                service.ConfiguredUserIdentifierClaim = options.UserIdentifierClaim;
                service.ConfiguredUserNameClaim = options.UserNameClaim;
                service.ConfiguredUserEmailClaim = options.UserEmailClaim;
                service.PolicyOptions = options;

                // If the roles are passed as startup they overrule the runtime configuration and will be used as
                // master tokens

                if (withStartupToken is { RolesClaims: null, ValidMinutes: 0 })
                {
                    return service;
                }

                // A token is issued for a fresh random identifier with the requested roles and
                // lifetime, e.g. ValidMinutes 60 gives a token valid for an hour from first
                // resolution.
                var masterToken =
                    service.CreateToken(Guid.NewGuid(), withStartupToken.ValidMinutes, withStartupToken.RolesClaims);

                // Logger is assigned in BuildApp; this factory runs when the service is first
                // resolved from the built container.
                Logger.LogWarning(
                    "The following startup token was created which is valid {Valid} minutes from now: '{MasterToken}'",
                    withStartupToken.ValidMinutes,
                    masterToken);

                return service;
            });

        // The non-generic interface forwards to the same singleton, so both lookups share one
        // configured instance.
        Services.AddSingleton<ITokenService>(provider => provider.GetRequiredService<ITokenService<TRoleEnum>>());

        // The repository holds this builder so policy definitions can continue the chain.
        return new AuthorizationPolicyRepository<TPolicyEnum, TRoleEnum>(this);
    }

    public DaldanexWebHostBuilder AddSharedLocalizer<TLocalizeEnum>() where TLocalizeEnum : Enum
    {
        // Registers a localizer keyed by the given enum type through the localization library.
        Services.WithLocalizer<TLocalizeEnum>();

        return this;
    }

    /// <summary>
    /// Add swagger configuration
    /// </summary>
    /// <param name="version">The version of the api to add support for</param>
    /// <param name="title">The title to add</param>
    /// <param name="description">The description to add</param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddSwagger(string version, string title, string description)
    {
        // Newtonsoft support keeps the generated schema consistent with the Newtonsoft JSON
        // formatters that AddMvc and AddControllers add by default.
        Services.AddSwaggerGenNewtonsoftSupport();
        Services.AddEndpointsApiExplorer();
        // This lambda runs when SwaggerGen options are first resolved, not at call time, so the
        // XML lookup and the Logger it uses belong to the built application.
        Services.AddSwaggerGen(swagger =>
        {
            // The version string is both the document name and its displayed version, e.g. "v1".
            swagger.SwaggerDoc(version, new OpenApiInfo
            {
                Version = version,
                Title = title,
                Description = description
            });

            // Add Xml documentation if available

            var file = (Assembly.GetEntryAssembly()?.GetName().Name ?? "") + ".xml";

            // Xml Comments

            var xmlPath = Path.Combine(
                AppContext.BaseDirectory,
                file);

            // The XML file is expected in the base directory, named after the entry assembly, e.g.
            // "MyApi.xml"; a missing file only loses the descriptions.
            if (File.Exists(xmlPath))
            {
                swagger.IncludeXmlComments(xmlPath);
            }
            else
            {
                Logger.LogWarning(
                    "Xml documentation file '{Path}' not found. Swagger documentation not added",
                    xmlPath);
            }

            // Add Bearer support

            swagger.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Name = "Authorization",
                Type = SecuritySchemeType.ApiKey,
                Scheme = "Bearer",
                BearerFormat = "JWT",
                In = ParameterLocation.Header,
                Description = "JWT Authorization header using the Bearer scheme. \r\n\r\n " +
                              $"Enter 'Bearer' [space] and then your token in the text input below.\r\n\r\nExample: \"Bearer 12345abcdef\""
            });

            // Applies the "Bearer" scheme defined above as a global requirement, so the UI sends
            // the entered header with every operation.
            swagger.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    Array.Empty<string>()
                }
            });
        });

        return this;
    }

    /// <summary>
    /// Add mvc support
    /// </summary>
    /// <param name="useNewtonsoftJson"></param>
    /// <param name="addXmlSerializerFormatters"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddMvc(bool useNewtonsoftJson = true, bool addXmlSerializerFormatters = true)
    {
        // Both formatter options default to on: Newtonsoft replaces System.Text.Json for input and
        // output, and XML formatters add XML content negotiation.
        var builder = Services.AddMvc();

        if (useNewtonsoftJson)
        {
            builder.AddNewtonsoftJson();
        }

        if (addXmlSerializerFormatters)
        {
            builder.AddXmlSerializerFormatters();
        }

        return this;
    }

    /// <summary>
    /// Add route options for linkgenerator option configuration
    /// Only useful for referral configurations
    /// </summary>
    /// <param name="routeOptionsSetup"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRouteOptions(Action<RouteOptions>? routeOptionsSetup = null)
    {
        // A null action registers nothing, leaving the default RouteOptions in place.
        if (routeOptionsSetup != null)
        {
            Services.Configure(routeOptionsSetup);
        }

        return this;
    }

    /// <summary>
    /// Add session configuration for backend for frontend session support
    /// </summary>
    /// <param name="sessionOptionsSetup"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddSessionConfiguration(Action<SessionOptions>? sessionOptionsSetup = null)
    {
        // Session services are registered only with a setup action; BuildApp's withSession adds
        // the session middleware separately, and that middleware needs these services.
        if (sessionOptionsSetup != null)
        {
            Services.AddSession(sessionOptionsSetup);
        }

        return this;
    }

    /// <summary>
    /// Configures the default forwarded headers support
    /// </summary>
    /// <param name="forwardedHeaders"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddConfiguration(ForwardedHeaders forwardedHeaders, out ForwardedHeadersOptions options)
    {
        // Networks and proxies are parsed once at call time; both the registered options and the
        // returned copy get the same lists.
        var knownNetworks = new List<IPNetwork>();
        var knownProxies = new List<IPAddress>();

        // Setup knownNetworks

        var knownNetworksString = Configuration["KnownNetworks"];

        if (!string.IsNullOrEmpty(knownNetworksString))
        {
            foreach (var networkString in knownNetworksString.Split(","))
            {
                var components = networkString.Split("/");

                if (components.Length != 2)
                {
                    throw new InvalidOperationException("KnownNetworks syntax error. Usage 0.0.0.0/0");
                }

                knownNetworks.Add(new IPNetwork(IPAddress.Parse(components[0]), Convert.ToInt32(components[1])));
            }
        }

        // Setup knownProxies

        var knownProxiesString = Configuration["KnownProxies"];

        // KnownProxies holds host names or addresses resolved through DNS during startup; each
        // entry uses its first IPv4 address, and First throws if none is returned.
        if (!string.IsNullOrEmpty(knownProxiesString))
        {
            var proxies = knownProxiesString.Split(",");
            knownProxies.AddRange(proxies.Select(knownProxiesString =>
                Dns.GetHostEntry(knownProxiesString).AddressList
                    .First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)));
        }

        // Registers the options for anything resolving ForwardedHeadersOptions from the container.
        // Header symmetry is not required, and the default (null) forward limit removes the hop
        // limit.
        Services.Configure<ForwardedHeadersOptions>(options =>
        {
            options.ForwardedHeaders = forwardedHeaders;
            options.RequireHeaderSymmetry = false;
            options.ForwardLimit = default;

            knownNetworks.ForEach(n => options.KnownNetworks.Add(n));
            knownProxies.ForEach(p => options.KnownProxies.Add(p));
        });

        // And setup the return options

        var setoptions = new ForwardedHeadersOptions
        {
            ForwardedHeaders = forwardedHeaders,
            RequireHeaderSymmetry = false,
            ForwardLimit = null
        };

        // The returned copy is meant for BuildApp's withForwardedHeaders, which takes options
        // directly instead of resolving them.
        knownNetworks.ForEach(n => setoptions.KnownNetworks.Add(n));
        knownProxies.ForEach(p => setoptions.KnownProxies.Add(p));

        // Assigned last so the out value already holds every parsed network and proxy.
        options = setoptions;

        return this;
    }

    /// <summary>
    /// Setup data protection using directory configured in configuration 'DataProtectionPath'
    /// If no directory is configured, the local directory is used which will be removed when
    /// recreating containers
    /// </summary>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddDataProtection()
    {
        // An unset path falls back to "./", which also triggers the warning below; the check
        // compares the literal string only.
        var path = Configuration["DataProtectionPath"] ?? "./";

        if (path.Equals("./"))
        {
            // Uses the static Serilog logger because the builder's Logger is not set until
            // BuildApp.
            Log.Warning(
                "DataProtection path is not configured. Keys are stored at the local path ./ which is normally not persisted. Check the configuration");
        }

        // A directory that cannot be created is logged with its path and turned into
        // InvalidOperationException, stopping startup.
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Log.Error(
                    "Unable to create configured data protection path '{Path}'. Create directory failed with an error: {Error}",
                    path,
                    e.Message);

                throw new InvalidOperationException("Invalid configuration detected");
            }
        }

        // Keys are stored as files in the directory and protected with AES-256-CBC and HMACSHA256.
        Services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(path))
            .UseCryptographicAlgorithms(
                new AuthenticatedEncryptorConfiguration()
                {
                    EncryptionAlgorithm = EncryptionAlgorithm.AES_256_CBC,
                    ValidationAlgorithm = ValidationAlgorithm.HMACSHA256
                });

        return this;
    }

    /// <summary>
    /// Add controller support
    /// </summary>
    /// <param name="useNewtonsoftJson"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddControllers(bool useNewtonsoftJson = true)
    {
        // Without Newtonsoft the default System.Text.Json formatters stay in place.
        var builder = Services.AddControllers();

        if (useNewtonsoftJson)
        {
            builder.AddNewtonsoftJson(options =>
            {
                // DefaultContractResolver keeps property names as declared in C# instead of
                // camel-casing them.
                options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                // Numbers and dates in request bodies are read using the request's culture.
                options.ReadJsonWithRequestCulture = true;
                // Formatter exception messages may be returned in model state errors.
                options.AllowInputFormatterExceptionMessages = true;
                options.SerializerSettings.Converters.Add(new StringEnumConverter()); //serialize using string names
            });
        }

        return this;
    }

    /// <summary>
    /// Add a middleware 
    /// </summary>
    /// <typeparam name="TMiddleware"></typeparam>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddMiddleware<TMiddleware>(params object[] arguments) where TMiddleware : class
    {
        // Non-routed entries are added in BuildApp right after Build, ahead of the other
        // middleware BuildApp adds; arguments go to the middleware constructor.
        RegisteredMiddleware.Add((typeof(TMiddleware), false, arguments));

        return this;
    }

    /// <summary>
    /// Add a routed middleware
    /// </summary>
    /// <typeparam name="TMiddleware"></typeparam>
    /// <param name="arguments"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddRoutedMiddleware<TMiddleware>(params object[] arguments) where TMiddleware : class
    {
        // Routed entries wait for IncludeRoutedMiddlewares, so the caller decides where they sit
        // relative to routing.
        RegisteredMiddleware.Add((typeof(TMiddleware), true, arguments));

        return this;
    }

    /// <summary>
    /// Returns the application query service provider 
    /// </summary>
    /// <returns></returns>
    public IServiceProvider GetApplicationServiceProvider()
    {
        // Only valid after BuildApp; before that WebApplication is unassigned.
        return WebApplication.Services;
    }

    /// <summary>
    /// Build the application
    /// </summary>
    /// <param name="withForwardedHeaders"></param>
    /// <param name="enableDeveloperExceptionHandlerInDevelopment"></param>
    /// <param name="enableProductionExceptionHandlerSetup"></param>
    /// <param name="withSession"></param>
    /// <param name="developStaticFilesOptions"></param>
    /// <param name="productionStaticFilesOption"></param>
    /// <param name="withStaticFiles">Indicates when true that static files may be configured using static files directory</param>
    /// <param name="withSupportedCultures"></param>
    /// <param name="certificateSelector"></param>
    /// <param name="bindings"></param>
    /// <param name="enableProductionExceptionHandlerInDevelopment">For debugging purposes, handle the production error handler also in development scenarios</param>
    /// <returns></returns>
    public WebAppConfigurator BuildApp(
        ForwardedHeadersOptions? withForwardedHeaders = default,
        bool enableDeveloperExceptionHandlerInDevelopment = default,
        Action<IApplicationBuilder>? enableProductionExceptionHandlerSetup = null,
        bool withSession = default,
        StaticFileOptions? developStaticFilesOptions = default,
        StaticFileOptions? productionStaticFilesOption = default,
        bool? withStaticFiles = null,
        ICollection<string>? withSupportedCultures = default,
        Func<ConnectionContext, string?, X509Certificate2>? certificateSelector = null,
        IEnumerable<WebHostBinding>? bindings = default,
        bool enableProductionExceptionHandlerInDevelopment = false)
    {
        // Configure kestrel host properties

        var logstring = $"Applying host configuration{Environment.NewLine}";

        // The summary is built before Kestrel setup but logged only after Build, when a logger
        // exists.
        logstring += (bindings == null)
            ? $"Bindings: No binding configuration passed. Using default values{Environment.NewLine}"
            : $"Bindings: {JsonConvert.SerializeObject(bindings, Formatting.Indented)}{Environment.NewLine}";

        logstring += ApplicationCertificate == null
            ? $"Certificate: {(certificateSelector == null ? $"No certificate passed, no certificate selector passed{Environment.NewLine}" : $"No certificate passed, using a certificate selector{Environment.NewLine}")}"
            : $"Certificate: {(certificateSelector == null ? $"Subject: {ApplicationCertificate.SubjectName.Name}{Environment.NewLine}" : $"Initial: {ApplicationCertificate.SubjectName.Name} plus certificate selector{Environment.NewLine}")}";

        // Kestrel is touched only if bindings, a certificate or a selector is given; otherwise its
        // own defaults and configuration apply.
        if (bindings != null || ApplicationCertificate != null || certificateSelector != null)
        {
            // With only a certificate or selector, the empty list means no explicit listeners and
            // the HTTPS defaults below carry the certificate.
            bindings ??= [];

            // Captured by the Kestrel callback, which runs later when server options are built, so
            // it is read after the binding loop in that same callback.
            var certificateSet = false;

            WebApplicationBuilder.WebHost.ConfigureKestrel(serverOptions =>
            {
                // Bind to property list

                foreach (var binding in bindings)
                {
                    // Set once any TLS binding has a certificate source, e.g. one plain binding on
                    // 80 plus one on 443 with a certificate sets it true.
                    certificateSet = certificateSet ||
                                     (binding.UseSsl && (certificateSelector != null ||
                                                         ApplicationCertificate != null));

                    // Bind per configuration

                    serverOptions.Listen(binding.ListenAddress, binding.ListenPort, options =>
                    {
                        // Plain bindings listen without TLS even when a certificate is configured.
                        if (!binding.UseSsl)
                        {
                            return;
                        }

                        // A TLS binding with neither a selector nor a certificate gets UseHttps
                        // with no certificate set here.
                        options.UseHttps(hcoptions =>
                        {
                            // A selector takes precedence over the application certificate and
                            // picks a certificate per connection.
                            if (certificateSelector != null)
                            {
                                hcoptions.ServerCertificateSelector = certificateSelector;

                                return;
                            }

                            if (ApplicationCertificate != null)
                            {
                                hcoptions.ServerCertificate = ApplicationCertificate;
                            }
                        });
                    });
                }

                // When explicit TLS bindings already carry a certificate, HTTPS defaults are left
                // alone.
                if (certificateSet)
                {
                    return;
                }

                // With nothing to supply, HTTPS defaults stay as Kestrel's own.
                if (ApplicationCertificate == null && certificateSelector == null)
                {
                    return;
                }

                // Covers endpoints from configuration or defaults, with the same
                // selector-before-certificate order as the bindings.
                serverOptions.ConfigureHttpsDefaults(options =>
                {
                    if (certificateSelector != null)
                    {
                        options.ServerCertificateSelector = certificateSelector;

                        return;
                    }

                    if (ApplicationCertificate != null)
                    {
                        options.ServerCertificate = ApplicationCertificate;
                    }
                });
            });
        }

        // Build the webapplication

        WebApplication = WebApplicationBuilder.Build();
        // From here on Configuration is the built application's configuration, which later callers
        // of Configuration see.
        Configuration = WebApplication.Configuration;

        // Configure webapplication

        var env = WebApplication.Environment;

        // Now add the middlewares

        RegisteredMiddleware.Where(m => !m.Routed)
            .ToList().ForEach(mw => WebApplication.UseMiddleware(mw.Type, mw.arguments));

        // Non-routed middleware were added just before this, so they run ahead of Serilog request
        // options, forwarded headers, exception handling, session, static files and localization.
        WebApplication.EnableSerilogOptions();

        // The factory and a logger named after the application are published in
        // WebHostActivatedFeatures so the static token lifetime validator can log.
        var loggerFactory = WebApplication.Services.GetRequiredService<ILoggerFactory>();
        var logger = WebApplication.Services.GetRequiredService<ILoggerFactory>().CreateLogger(WebApplication.Environment.ApplicationName);

        WebHostActivatedFeatures.ApplicationLoggerFactory = loggerFactory;
        WebHostActivatedFeatures.ApplicationLogger = logger;

        // Assigning Logger here is what makes Logger usable by the Swagger and token service
        // lambdas resolved afterwards.
        Logger = logger;

        Logger.LogDebug("{Message}", logstring);

        // Forwarded headers come first among these so later middleware sees the client's scheme
        // and address.
        if (withForwardedHeaders != null)
        {
            WebApplication.UseForwardedHeaders(withForwardedHeaders);
        }

        // The developer page needs the flag and the Development environment, and is suppressed
        // when the production handler is forced in development.
        if (enableDeveloperExceptionHandlerInDevelopment && env.IsDevelopment() &&
            !enableProductionExceptionHandlerInDevelopment)
        {
            WebApplication.UseDeveloperExceptionPage();
        }

        // The production handler runs outside Development, or inside it when
        // enableProductionExceptionHandlerInDevelopment is true; with no setup action there is
        // none.
        if (enableProductionExceptionHandlerSetup != null &&
            (!env.IsDevelopment() || enableProductionExceptionHandlerInDevelopment))
        {
            WebApplication.UseExceptionHandler(enableProductionExceptionHandlerSetup);
        }

        // Add session when required

        if (withSession)
        {
            // Requires session services, which only AddSessionConfiguration with a setup action
            // registers.
            WebApplication.UseSession();
        }

        // BFF Support

        if (developStaticFilesOptions != null && env.IsDevelopment())
        {
            // The three static file choices are exclusive, tried in order: development options in
            // Development, production options elsewhere, then defaults when withStaticFiles is
            // true.
            WebApplication.UseStaticFiles(developStaticFilesOptions);
        }
        else if (productionStaticFilesOption != null && !env.IsDevelopment())
        {
            WebApplication.UseStaticFiles(productionStaticFilesOption);
        }
        else if (withStaticFiles is true)
        {
            WebApplication.UseStaticFiles();
        }

        // Add request localization

        if (withSupportedCultures != null && withSupportedCultures.Any())
        {
            // Unknown culture names make the CultureInfo constructor throw during BuildApp.
            var cultures = withSupportedCultures.Select(c => new CultureInfo(c)).ToArray();

            // The first listed culture is the default for both formatting and UI text, e.g.
            // ["nl-NL","en-US"] defaults to nl-NL.
            WebApplication.UseRequestLocalization(
                new RequestLocalizationOptions
                {
                    DefaultRequestCulture = new RequestCulture(withSupportedCultures.First(),
                        withSupportedCultures.First()),
                    SupportedCultures = cultures,
                    SupportedUICultures = cultures
                });
        }

        // Application configurator

        return new WebAppConfigurator(this, WebApplication, Logger);
    }

    /// <summary>
    /// Add cors options
    /// </summary>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddCors()
    {
        // Registers CORS services with no policies; the overload below lets policies be defined.
        Services.AddCors();

        return this;
    }

    /// <summary>
    /// Add cors options
    /// </summary>
    /// <param name="corsOptions"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddCors(Action<CorsOptions> corsOptions)
    {
        Services.AddCors(corsOptions);

        return this;
    }

    /// <summary>
    /// Indicates if the builder has a configured default authentication scheme
    /// </summary>
    /// <param name="authenticationScheme"></param>
    /// <returns></returns>
    public bool HasConfiguredDefaultAuthenticationScheme(out string? authenticationScheme)
    {
        // A null scheme comes back as "", and the result is false for null or empty.
        authenticationScheme = DefaultAuthenticationScheme ?? "";

        return !string.IsNullOrEmpty(DefaultAuthenticationScheme);
    }

    /// <summary>
    /// Initialize jwt bearer authentication middleware
    /// </summary>
    /// <param name="tokenConfigurationSectionName">The configuration section containing the token authentication configuration</param>
    /// <param name="setupAction"></param>
    /// <param name="useCookies"></param>
    /// <param name="cookieSetupAction"></param>
    /// <returns></returns>
    public DaldanexWebHostBuilder AddJwtBearerAuthentication(
        string tokenConfigurationSectionName,
        Action<JwtBearerAuthenticationOptions>? setupAction = null,
        bool useCookies = true,
        Action<CookieAuthenticationOptions>? cookieSetupAction = null,
        bool saveToken = true,
        string? defaultAuthenticationScheme = null)
    {
        // setupAction is applied at once; only the Events it sets are used later, in the bearer
        // options.
        var jwtOptions = new JwtBearerAuthenticationOptions();

        if (setupAction != null)
        {
            setupAction.Invoke(jwtOptions);
        }

        // Kept for the token service factory, which reads it when the service is first resolved.
        TokenConfigurationSectionName = tokenConfigurationSectionName;

        // TokenSecurity is filled from the section only when a name is given; the bearer options
        // below read its Issuer, Audience and Secret.
        if (!string.IsNullOrEmpty(TokenConfigurationSectionName))
        {
            TokenSecurity.Initialize(Configuration, TokenConfigurationSectionName);
        }

        // Without a scheme argument, Bearer is the default for authenticating and challenging.
        // This argument does not set DefaultAuthenticationScheme, which only
        // AddPolicyAuthorization sets.
        AuthenticationBuilder
            = string.IsNullOrEmpty(defaultAuthenticationScheme)
                ? Services.AddAuthentication(option =>
                {
                    option.DefaultAuthenticateScheme = "Bearer";
                    option.DefaultChallengeScheme = "Bearer";
                })
                : Services.AddAuthentication(defaultAuthenticationScheme);

        // Cookie authentication is added when useCookies is true or a cookie setup action is
        // given, so passing an action overrides useCookies false.
        if (useCookies || cookieSetupAction != null)
        {
            if (cookieSetupAction != null)
            {
                AuthenticationBuilder.AddCookie(cookieSetupAction);
            }
            else
            {
                AuthenticationBuilder.AddCookie();
            }
        }

        // The options lambda runs when bearer options are first built, so TokenSecurity values are
        // read then, not at this call.
        _ = AuthenticationBuilder
            .AddJwtBearer((Action<JwtBearerOptions>)(options =>
            {
                // Metadata over plain HTTP is allowed; SaveToken keeps the raw token in the
                // authentication properties when true.
                options.RequireHttpsMetadata = false;
                options.SaveToken = saveToken;
                options.Events = jwtOptions.Events;

                // Issuer, audience, lifetime and signing key are all checked. Lifetime goes
                // through SecurityTokenLifetimeValidator, and the symmetric key is the UTF-8 bytes
                // of the configured secret.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = TokenSecurity.Issuer,
                    ValidAudience = TokenSecurity.Audience,
                    LifetimeValidator = SecurityTokenLifetimeValidator,
                    IssuerSigningKey =
                        new SymmetricSecurityKey(
                            Encoding.UTF8.GetBytes(TokenSecurity.Secret))
                };
            }));

        return this;
    }

    /// <summary>
    /// Create a new builder instance
    /// </summary>
    /// <param name="commandLineArguments">The command line arguments</param>
    /// <returns></returns>
    public static DaldanexWebHostBuilder CreateBuilder(params string[] commandLineArguments)
    {
        // The private constructor makes this the only way to get an instance, so
        // WebApplicationBuilder and Configuration are always set together from one builder.
        var builder = WebApplication.CreateBuilder(commandLineArguments);

        // Configuration starts as the builder's configuration and is replaced by the built
        // application's in BuildApp.
        return new DaldanexWebHostBuilder
        {
            WebApplicationBuilder = builder,
            Configuration = builder.Configuration
        };
    }
}
