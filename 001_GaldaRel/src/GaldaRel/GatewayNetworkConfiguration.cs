using GaldaRel.Extensions;
using GaldaRel.Network;
using DALDANEX.WebHost.Classes;
using DALDANEX.WebHost.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ILogger = Serilog.ILogger;

namespace GaldaRel;

public class GatewayNetworkConfiguration : IGatewayNetworkConfiguration
{
    /// <summary>
    /// Set only after all four initialization steps succeed; if one throws it stays false, so the
    /// next read of an initializing member reruns every step from the start.
    /// </summary>
    private bool Initialized { get; set; }

    private int InternalAddressPort { get; set; }

    private int InternalRpcPort { get; set; }

    private int InternalBinRpcPort { get; set; }

    private IPAddress? InternalAddress { get; set; }

    /// <summary>
    /// Last resolved external address; it is returned as is while no re-resolution is due, and left
    /// unchanged when a re-resolution throws.
    /// </summary>
    private IPAddress? ExternalAddressInternal { get; set; }

    /// <summary>
    /// Set from RpcInterfaceAddress or from InternalAddress, so a listener bound to all interfaces
    /// can still expose one address to central units.
    /// </summary>
    private IPAddress? ExposedRpcEventListenerAddressInternal { get; set; }

    private bool ExternalAddressNeedsToBeResolved { get; set; }

    /// <summary>
    /// Picks the re-resolution strategy: true repeats the public-address lookup over the network,
    /// false looks up the host stored in ExternalAddressResolvedByHostname.
    /// </summary>
    private bool ExternalAddressResolvedByNetwork { get; set; }

    private string? ExternalAddressResolvedByHostname { get; set; }

    /// <summary>
    /// UTC time of the last resolution; null for a literal address, which never needs one.
    /// </summary>
    private DateTime? ExternalAddressResolvedAt { get; set; }

    /// <summary>
    /// Comes from the root key Configuration:DockerHost, not from the network section, and is used
    /// only when the local address is the keyword DockerHost.
    /// </summary>
    public string DockerHost { get; private set; }

    /// <summary>
    /// Supplied by FromConfigurationSection; every initialization step logs through it, so it must
    /// be set before the first initializing read.
    /// </summary>
    public ILogger Logger { get; private set; }

    public IGatewayNetworkConfiguration WithDockerHost(string dockerHost)
    {
        this.DockerHost = dockerHost;
        return this;
    }

    public IGatewayNetworkConfiguration WithBootstrapLogger(ILogger logger)
    {
        this.Logger = logger;
        return this;
    }

    public IEnumerable<WebHostBinding> Bindings
    {
        get
        {
            this.EnsureInitialized();
            // Builds a new list on each read: HTTPS on InternalAddressPort and plain RPC on
            // InternalRpcPort, both on InternalAddress; the BIN-RPC port gets no binding here.
            return (IEnumerable<WebHostBinding>)new List<WebHostBinding>()
      {
        new WebHostBinding()
        {
          ListenAddress = this.InternalAddress,
          ListenPort = this.InternalAddressPort,
          UseSsl = true
        },
        new WebHostBinding()
        {
          ListenAddress = this.InternalAddress,
          ListenPort = this.InternalRpcPort,
          UseSsl = false
        }
      };
        }
    }

    public IPAddress ExternalAddress
    {
        get
        {
            this.EnsureInitialized();
            // The cached value is returned when no refresh is needed or the last resolution is
            // under five minutes old; a resolution at minute 0 is reused through 4:59 and redone
            // from 5:00, since the comparison is strictly greater.
            if (!this.ExternalAddressNeedsToBeResolved || this.ExternalAddressResolvedAt.HasValue && (this.ExternalAddressResolvedAt.Value.AddMinutes(5.0) > DateTime.UtcNow))
                return this.ExternalAddressInternal;
            // Network strategy: the public IPv4 lookup is repeated, and a failure throws instead
            // of falling back to the stale address.
            if (this.ExternalAddressResolvedByNetwork)
            {
                this.Logger.Information("Re-resolving external network address");
                string failureMessage;
                IPAddress address;
                if (!GatewayNetworkConfiguration.ResolveIpAddressByConnection(out address, out failureMessage))
                    throw new InvalidOperationException(failureMessage);
                this.ExternalAddressInternal = address;
                this.ExternalAddressResolvedAt = new DateTime?(DateTime.UtcNow);
                this.Logger.Information("Re-resolved external network address to: {Address}", (object)address.ToString());
                return this.ExternalAddressInternal;
            }
            // Hostname strategy; arriving here without a stored hostname means neither strategy
            // was recorded.
            if (string.IsNullOrEmpty(this.ExternalAddressResolvedByHostname))
                throw new InvalidOperationException("Unable to resolve external ip address. No strategy could be choosen how to resolve the address");
            string hostnameFailureMessage;
            IPAddress hostnameAddress;
            if (!this.ExternalAddressResolvedByHostname.ResolveIpAddressByHostname(out hostnameAddress, out hostnameFailureMessage))
                throw new InvalidOperationException(hostnameFailureMessage);
            this.ExternalAddressInternal = hostnameAddress;
            this.ExternalAddressResolvedAt = new DateTime?(DateTime.UtcNow);
            this.Logger.Information("Re-resolved external network address by hostname to: {Address}", (object)hostnameAddress.ToString());
            return this.ExternalAddressInternal;
        }
    }

    /// <summary>
    /// Set only during initialization, so reading it before any initializing member gives 0.
    /// </summary>
    public int ExternalAddressPort { get; private set; }

    /// <summary>
    /// ExternalAddress is evaluated first in the interpolation, which initializes the object before
    /// ExternalAddressPort is read.
    /// </summary>
    public string ExternalUrl => $"https://{this.ExternalAddress}:{this.ExternalAddressPort}";

    public string RpcInterfaceAddress
    {
        get
        {
            this.EnsureInitialized();
            return $"{(object)this.InternalAddress}:{this.InternalRpcPort}";
        }
    }

    public string BinRpcInterfaceAddress
    {
        get
        {
            this.EnsureInitialized();
            return $"{(object)this.InternalAddress}:{this.InternalBinRpcPort}";
        }
    }

    public string ExposedRpcInterfaceAddress
    {
        get
        {
            this.EnsureInitialized();
            // Uses the same RPC port as RpcInterfaceAddress, paired with the exposed event
            // listener address instead of the listen address.
            return $"{this.ExposedRpcEventListenerAddressInternal}:{this.InternalRpcPort}";
        }
    }

    public string ExposedBinRpcInterfaceAddress
    {
        get
        {
            this.EnsureInitialized();
            return $"{this.ExposedRpcEventListenerAddressInternal}:{this.InternalBinRpcPort}";
        }
    }

    [ConfigurationKeyName("ExternalAddress")]
    public string ExternalAddressConfiguration { get; set; }

    [ConfigurationKeyName("LocalAddress")]
    public string LocalAddressConfiguration { get; set; }

    /// <summary>
    /// Must hold exactly two distinct non-zero ports: the first becomes the bound RPC port, the
    /// second the BIN-RPC port.
    /// </summary>
    [ConfigurationKeyName("RpcPorts")]
    public int[] RpcPortConfiguration { get; set; }

    /// <summary>
    /// Optional IPv4 address sent to central units as the event target; it is required when the
    /// local address is any.
    /// </summary>
    [ConfigurationKeyName("RpcInterfaceAddress")]
    public string LocalRpcAddressConfiguration { get; set; }

    private static bool ResolveIpAddressByConnection(
      out IPAddress address,
      out string failureMessage)
    {
        failureMessage = (string)null;
        address = (IPAddress)null;
        try
        {
            // Blocks on the asynchronous public-address lookup; any exception from it is caught
            // below and returned as a failure message rather than thrown.
            string publicIpv4String = NetworkUtilities.GetPublicIPv4AddressAsync().GetAwaiter().GetResult().ToString();
            // A lookup result that does not parse as IPv4 is rejected, and the returned text is
            // put in the message.
            if (NetworkExtensions.IsIpV4Address(publicIpv4String, out address))
                return true;
            failureMessage = "Unable to resolve external ipV4 address from network. The resolved address '" + publicIpv4String + "' is not a valid ipV4 address";
            return false;
        }
        catch (Exception ex)
        {
            failureMessage = "Unable to resolve external ipV4 address from network: " + ex.Message;
            return false;
        }
    }

    private void InitializeExternalAddressConfiguration()
    {
        this.Logger.Information("External address configuration based on: {Setting}", (object)this.ExternalAddressConfiguration);
        if (string.IsNullOrEmpty(this.ExternalAddressConfiguration))
            this.ExternalAddressConfiguration = "0.0.0.0";
        if (this.ExternalAddressConfiguration.Trim().StartsWith(":"))
            this.ExternalAddressConfiguration = "0.0.0.0" + this.ExternalAddressConfiguration.Trim();
        this.Logger.Information("Mapped to: {Setting}", (object)this.ExternalAddressConfiguration);
        string[] parts = this.ExternalAddressConfiguration.Split(":");
        string addressPart = parts[0];
        this.Logger.Information("Address part only: {AddressPart}", (object)addressPart);
        // More than one colon is rejected, so host:80:81 splits into three parts and throws, and
        // an IPv6 literal cannot be configured here.
        if (parts.Length > 2 || parts.Length == 0)
            throw new InvalidOperationException("Invalid external address configuration value: '" + this.ExternalAddressConfiguration + "'");
        // Default external port, used when only an address is given.
        string portPart = "443";
        if (parts.Length == 2)
        {
            this.Logger.Information("Using external port from configured external ip-address: {Port}", (object)parts[1]);
            portPart = parts[1];
        }
        else
            this.Logger.Information("Using external port from default external port as no port configured: {Port}", (object)portPart);
        int port;
        // A port that does not parse as an int throws before any address state is changed.
        if (!int.TryParse(portPart, out port))
            throw new InvalidOperationException("Invalid external address port configured. '" + portPart + "' is not a valid port number");
        this.ExternalAddressNeedsToBeResolved = false;
        if (addressPart.Trim().Equals("0.0.0.0"))
        {
            this.Logger.Information("External address needs to be resolved as configured as 0.0.0.0");
            this.ExternalAddressNeedsToBeResolved = true;
            string failureMessage;
            IPAddress address;
            if (GatewayNetworkConfiguration.ResolveIpAddressByConnection(out address, out failureMessage))
            {
                this.ExternalAddressResolvedByNetwork = true;
                this.ExternalAddressResolvedByHostname = (string)null;
                this.ExternalAddressInternal = address;
                this.ExternalAddressResolvedAt = new DateTime?(DateTime.UtcNow);
                this.Logger.Information("External address resolved. Result: {Resolved}", (object)address.ToString());
            }
            else
                throw new InvalidOperationException(failureMessage);
        }
        else
        {
            IPAddress address;
            // A literal IPv4 address is used directly and never re-resolved.
            if (NetworkExtensions.IsIpV4Address(addressPart, out address))
            {
                this.ExternalAddressNeedsToBeResolved = false;
                this.ExternalAddressInternal = address;
                this.Logger.Information("External address resolved. Result: {Resolved}", (object)address.ToString());
            }
            else
            {
                this.Logger.Information("External address needs to be resolved");
                this.ExternalAddressNeedsToBeResolved = true;
                string failureMessage;
                // Anything else is treated as a hostname, which is stored so the ExternalAddress
                // getter can repeat the lookup later.
                if (addressPart.ResolveIpAddressByHostname(out address, out failureMessage))
                {
                    this.ExternalAddressResolvedByNetwork = false;
                    this.ExternalAddressResolvedByHostname = addressPart;
                    this.ExternalAddressInternal = address;
                    this.ExternalAddressResolvedAt = new DateTime?(DateTime.UtcNow);
                    this.Logger.Information("External address resolved. Result: {Resolved}", (object)address.ToString());
                }
                else
                    throw new InvalidOperationException(failureMessage);
            }
        }
        // The port is stored last, only after the address step succeeded;
        // InitializeLocalAddressConfiguration reads it as its default port.
        this.ExternalAddressPort = port;
        this.Logger.Information("Using external address port: {Port}", (object)port);
    }

    private void InitializeRpcAddressConfiguration()
    {
        // Needs InternalAddress from InitializeLocalAddressConfiguration; listening on all
        // interfaces gives no single address to hand to central units, so RpcInterfaceAddress
        // becomes mandatory.
        if (this.InternalAddress.Equals((object)IPAddress.Any))
        {
            if (string.IsNullOrEmpty(this.LocalRpcAddressConfiguration))
                throw new InvalidOperationException("The local gateway is configured to be bound to any ip address of the system. Therefore a specific ip address which is send to central unit rpc servers to send events to could not be selected automatically. Please specifiy the configuration key 'RpcInterfaceAddress' in the configuration section 'Network' to provide a valid local ipv4 address where events from the central unit should be send to");
            IPAddress address;
            if (!this.LocalRpcAddressConfiguration.IsIpV4Address(out address))
                throw new InvalidOperationException("The configured ip address '" + this.LocalRpcAddressConfiguration + "' which is configured to listen for rpc events is not a valid ipv4 address");
            this.ExposedRpcEventListenerAddressInternal = address;
            this.Logger.Information("Rpc event listener will be exposed to central units as: '{IpAddress}'", (object)this.ExposedRpcEventListenerAddressInternal.ToString());
        }
        else if (!string.IsNullOrEmpty(this.LocalRpcAddressConfiguration))
        {
            // An explicit RpcInterfaceAddress takes precedence over a specific local address as
            // the exposed one.
            IPAddress address;
            if (!this.LocalRpcAddressConfiguration.IsIpV4Address(out address))
                throw new InvalidOperationException("The configured ip address '" + this.LocalRpcAddressConfiguration + "' which is configured to listen for rpc events is not a valid ipv4 address");
            this.ExposedRpcEventListenerAddressInternal = address;
            this.Logger.Information("Rpc event listener will be exposed to central units as: '{IpAddress}'", (object)this.ExposedRpcEventListenerAddressInternal.ToString());
        }
        else
        {
            // Without an override the local address itself is exposed, so it must be IPv4.
            if (this.InternalAddress.AddressFamily != global::System.Net.Sockets.AddressFamily.InterNetwork)
                throw new InvalidOperationException($"The local ip address '{(object)this.InternalAddress}' to be used for listening to rpc events is not a valid ipv4 address. You can always specifiy the configuration key 'RpcInterfaceAddress' in the configuration section 'Network' for setting up a valid ipv4 address for this");
            this.ExposedRpcEventListenerAddressInternal = this.InternalAddress;
        }
    }

    private void InitializeLocalAddressConfiguration()
    {
        this.Logger.Information("Local address configuration based on: {Setting}", (object)this.LocalAddressConfiguration);
        // Empty falls back to any, meaning all interfaces.
        if (string.IsNullOrEmpty(this.LocalAddressConfiguration))
            this.LocalAddressConfiguration = "any";
        // A bare port gets any prepended, so :9443 becomes any:9443.
        if (this.LocalAddressConfiguration.Trim().StartsWith(":"))
            this.LocalAddressConfiguration = "any" + this.LocalAddressConfiguration.Trim();
        this.Logger.Information("Mapped to: {Setting}", (object)this.LocalAddressConfiguration);
        string[] parts = this.LocalAddressConfiguration.Split(":");
        string addressPart = parts[0];
        this.Logger.Information("Address part only: {AddressPart}", (object)addressPart);
        if (parts.Length > 2 || parts.Length == 0)
            throw new InvalidOperationException("Invalid local address configuration value: '" + this.LocalAddressConfiguration + "'");
        // The default port is the external port: with ExternalAddress :8443 and LocalAddress any,
        // the gateway listens on 8443, which is why the external step must run first.
        string portPart = this.ExternalAddressPort.ToString();
        if (parts.Length == 2)
        {
            this.Logger.Information("Using internal port from configured internal ip-address: {Port}", (object)parts[1]);
            portPart = parts[1];
        }
        else
            this.Logger.Information("Using internal port from external ip-address as not internal port set: {Port}", (object)portPart);
        int port;
        if (!int.TryParse(portPart, out port))
            throw new InvalidOperationException("Invalid local address port configured. '" + portPart + "' is not a valid port number");
        // The port is stored before the address is resolved, so it stays set even if the
        // resolution below throws.
        this.InternalAddressPort = port;
        this.Logger.Information("Resolved internal address port: {Port}", (object)port);
        if (addressPart.Trim().Equals("0.0.0.0") || addressPart.Trim().Equals("any", StringComparison.OrdinalIgnoreCase))
        {
            this.Logger.Information("Listening on ALL internal ip addresses as configured as 0.0.0.0 or any");
            this.InternalAddress = IPAddress.Any;
        }
        else
        {
            this.InternalAddress = GatewayNetworkConfiguration.ResolveIpAddressAsIPv4(addressPart, this.DockerHost, this.Logger);
            // Null comes back when a hostname has no IPv4 entry.
            if (this.InternalAddress == null)
                throw new InvalidOperationException("Invalid local address configured. Unable to get ip address of '" + addressPart + "'");
        }
    }

    private static IPAddress? ResolveIpAddressAsIPv4(
      string addressOrHostname,
      string? dockerHost,
      ILogger logger)
    {
        try
        {
            // The keyword DockerHost is matched case-insensitively and resolved through the value
            // of Configuration:DockerHost rather than by looking up the keyword itself.
            if (addressOrHostname.Equals("DockerHost", StringComparison.OrdinalIgnoreCase))
            {
                logger.Information("Resolving internal address from docker host: {DockerHost}", (object)dockerHost);
                IPAddress ipAddress = HConnectIpAddress.ValidateAndCreateIpV4(addressOrHostname,
                    dockerHost, true, false, true).IpAddress;
                IPAddress address = ipAddress;
                logger.Information("Resolved from docker host as: {Ip}", (object)address.ToString());
                return address;
            }
            IPAddress parsedAddress;
            // Text that parses as an address is returned as is; anything else goes to DNS.
            if (!IPAddress.TryParse(addressOrHostname, out parsedAddress))
            {
                logger.Information("Resolving internal address from host entry of '{HostEntry}'", (object)addressOrHostname);
                IPHostEntry hostEntry = Dns.GetHostEntry(addressOrHostname);
                // Only the first IPv4 entry of the host's address list is taken; IPv6 entries are
                // skipped, and no IPv4 entry yields null.
                IPAddress? firstAddress = ((IEnumerable<IPAddress>)hostEntry.AddressList).FirstOrDefault<IPAddress>((Func<IPAddress, bool>)(al =>
                  al.AddressFamily == global::System.Net.Sockets.AddressFamily.InterNetwork));
                logger.Information("Used hostentry with hostname '{Hostname}' and aliases '{Aliases}'", (object)hostEntry.HostName, (object)string.Join(",", hostEntry.Aliases));
                logger.Information("Resolved from first internetwork address of hostname address list to: {Ip}", (object)firstAddress?.ToString());
                return firstAddress;
            }
            logger.Information("Resolved from configured ip address: {Ip}", (object)parsedAddress.ToString());
            return parsedAddress;
        }
        catch (Exception ex)
        {
            // Every failure in this method, from the docker host, DNS or logging, is rethrown as
            // InvalidOperationException naming the configured value.
            throw new InvalidOperationException("Invalid local address configured. Unable to get ip address of '" + addressOrHostname + "': " + ex.Message);
        }
    }

    private void InitializeRpcPortConfiguration()
    {
        // Requires exactly two ports, both non-zero and different, so [2001, 2001] or [2001]
        // throws.
        if (this.RpcPortConfiguration == null || !((IEnumerable<int>)this.RpcPortConfiguration).Any<int>() || this.RpcPortConfiguration.Length != 2 || this.RpcPortConfiguration[0] == 0 || this.RpcPortConfiguration[1] == 0 || this.RpcPortConfiguration[0] == this.RpcPortConfiguration[1])
            throw new InvalidOperationException("Invalid rpc port configuration. 2 different rpc ports > 0 have to be configured in the configuration");
        this.InternalRpcPort = this.RpcPortConfiguration[0];
        this.InternalBinRpcPort = this.RpcPortConfiguration[1];
    }

    private void EnsureInitialized()
    {
        // Each initializing getter calls this first, so parsing runs only on the first successful
        // read.
        if (this.Initialized)
            return;
        this.Logger.Information("Initializing network configuration");
        // Order matters: the local step defaults its port to the external port, and the RPC
        // address step reads InternalAddress from the local step.
        this.InitializeExternalAddressConfiguration();
        this.InitializeLocalAddressConfiguration();
        this.InitializeRpcAddressConfiguration();
        this.InitializeRpcPortConfiguration();
        this.Logger.Information("Network configuration successfully initialized");
        this.Initialized = true;
    }

    public static IGatewayNetworkConfiguration FromConfigurationSection(
      IServiceCollection services,
      IConfiguration configuration,
      string sectionName,
      ILogger logger)
    {
        // A missing section throws here, when the service is registered, rather than on first use.
        IConfigurationSection section = configuration.GetSection(sectionName);
        if (!section.Exists())
            throw new InvalidOperationException("Unable to bind gateway network configuration for application configuration. The configuration section '" + sectionName + "' was not found");
        string dockerHost = configuration["Configuration:DockerHost"];
        // The binder maps keys to properties through their ConfigurationKeyName attributes; no
        // address is parsed yet.
        IGatewayNetworkConfiguration config = ConfigurationBinder.Get<GatewayNetworkConfiguration>((IConfiguration)section).WithBootstrapLogger(logger).WithDockerHost(dockerHost);
        // The factory returns this same instance, so the object returned to the caller and the one
        // resolved from the container share their lazy state.
        ServiceCollectionServiceExtensions.AddSingleton<IGatewayNetworkConfiguration>(services, (Func<IServiceProvider, IGatewayNetworkConfiguration>)(_ => config));
        return config;
    }
}
