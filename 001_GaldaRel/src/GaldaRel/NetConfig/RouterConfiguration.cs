namespace GaldaRel.NetConfig;

using System;
using GaldaRel.NetConfig.Interfaces;
using DALDANEX.Amazon.Alexa.EventGateway.ApiClient.Interfaces;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Holds the router settings and gives lazy access to services from the dependency injection
/// container.
/// </summary>
public class RouterConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RouterConfiguration" /> class.
    /// </summary>
    /// <param name="serviceProvider">The ASP.NET core service provider.</param>
    public RouterConfiguration(IServiceProvider serviceProvider)
    {
        this.ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));

        // The services are resolved on first property access rather than here, so they need not be
        // constructible when this object is built. GetRequiredService throws if a service is not
        // registered. Lazy in its default mode caches that exception, so every later access
        // rethrows it.
        this.ClientDirectoryInitializer = new Lazy<IHConnectClientDirectory>(
            () => this.ServiceProvider.GetRequiredService<IHConnectClientDirectory>());

        this.AlexaEventGatewayInitializer = new Lazy<IAlexaEventGateway>(
            () => this.ServiceProvider.GetRequiredService<IAlexaEventGateway>());
    }

    /// <summary>
    /// Gets the Alexa Event Gateway.
    /// </summary>
    /// <value>
    /// The Alexa Event Gateway.
    /// </value>
    public IAlexaEventGateway AlexaEventGateway
    {
        get
        {
            return this.AlexaEventGatewayInitializer.Value;
        }
    }

    /// <summary>
    /// Gets the <see cref="IHConnectClientDirectory"/>.
    /// </summary>
    /// <value>
    /// The <see cref="IHConnectClientDirectory"/>.
    /// </value>
    public IHConnectClientDirectory ClientDirectory
    {
        get
        {
            return this.ClientDirectoryInitializer.Value;
        }
    }

    /// <summary>
    /// Gets or sets the id of the router.
    /// </summary>
    /// <value>
    /// The id.
    /// </value>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the router user account.
    /// </summary>
    /// <value>
    /// The router user account.
    /// </value>
    public string? RouterAccount { get; set; }

    /// <summary>
    /// Gets or sets the OpenVPN server source address.
    /// </summary>
    /// <value>
    /// The OpenVPN server source address.
    /// </value>
    public string OpenVpnServerSourceAddress { get; set; } = default!;

    /// <summary>
    /// Gets or sets the OpenVPN path.
    /// </summary>
    /// <value>
    /// The OpenVPN path.
    /// </value>
    public string OpenVpnPath { get; set; } = default!;

    /// <summary>
    /// Gets or sets the base URL of the Homematic remote service.
    /// </summary>
    /// <value>
    /// The homematic remote base URL.
    /// </value>
    public string HomematicRemoteBaseUrl { get; set; } = default!;

    /// <summary>
    /// Gets the wk html to x path constant.
    /// </summary>
    /// <value>The wk html to x path.</value>
    public string WkHtmlToxPath
    {
        get
        {
            // A fixed path that no setter or constructor argument can change.
            return "/bin";
        }
    }

    /// <summary>
    /// Gets the command which creates the license PDF.
    /// </summary>
    /// <value>The create license PDF command.</value>
    public string CreateLicensePdfCommand
    {
        get
        {
            // A fixed script path that no setter or constructor argument can change.
            return "/bin/createLicensePdf.sh";
        }
    }

    private IServiceProvider ServiceProvider { get; }

    private Lazy<IHConnectClientDirectory> ClientDirectoryInitializer { get; }

    private Lazy<IAlexaEventGateway> AlexaEventGatewayInitializer { get; }
}
