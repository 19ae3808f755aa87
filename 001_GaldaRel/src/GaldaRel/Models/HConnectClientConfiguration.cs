using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using DALDANEX.HConnect.Backend.ApiClient.Enumerations;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using GaldaRel.Controllers;
using GaldaRel.Enums;
using GaldaRel.Extensions;
using GaldaRel.Homematic.Api;
using GaldaRel.HostedService.Interfaces;
using GaldaRel.Models.ClientLog;
using GaldaRel.Models.Configuration;
using GaldaRel.NetConfig;
using GaldaRel.NetConfig.Interfaces;
using GaldaRel.XmlRpc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace GaldaRel.Models;

/// <summary>
/// The configuration of a client (a CCU and its user) of the gateway.
/// </summary>
/// <remarks>
/// The settings are read from the section <c>Configuration</c> of a settings file: the client's
/// <c>ConnectedClients/&lt;user&gt;/appsettings.json</c> in router mode (<see cref="CreateConfigurationFromFile"/>),
/// the program's own configuration in self-hosted mode (<see cref="CreateConfigurationFromConfiguration"/>).
/// Its values are the properties of this class, its sub sections the names of <see cref="ConfigSectionNamesEnum"/>.
/// In router mode a change of the file sets up a new configuration and gateway for the client.
/// </remarks>
public class HConnectClientConfiguration
{
    /// <summary>
    /// The name of a client's settings file.
    /// </summary>
    public const string SettingsFilename = "appsettings.json";

    /// <summary>
    /// The number of failed device discoveries in a row from which no further discovery is queued.
    /// </summary>
    private const int MaximumFailedDeviceDiscoveries = 3;

    private readonly object _watcherLock = new();
    private FileSystemWatcher? _watcher;
    private int _failedDeviceDiscoveries;
    private string _homematicXmlApiUrl = "";

    #region Constructors

    /// <summary>
    /// Creates the configuration of a client whose settings are part of the program's configuration (self-hosted mode).
    /// </summary>
    /// <param name="clientLog">The client log.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <param name="configurationRoot">The configuration the settings are read from.</param>
    /// <param name="router">The router.</param>
    /// <param name="deviceDiscoveryQueue">The queue of the device discoveries.</param>
    /// <param name="username">The user of the client.</param>
    /// <param name="nullGateway">True, if the configuration is used without a gateway.</param>
    /// <param name="debugSettings">The debug settings of the gateway.</param>
    public HConnectClientConfiguration(IGaldaRelClientLog clientLog, ILoggerFactory loggerFactory, IConfigurationRoot configurationRoot, IHConnectRouter router,
        IDeviceDiscoveryQueue deviceDiscoveryQueue, string username, bool nullGateway, GatewayDebugSettings debugSettings)
        : this(clientLog, loggerFactory, router, deviceDiscoveryQueue, username, debugSettings)
    {
        ConfigurationRoot = configurationRoot ?? throw new ArgumentNullException(nameof(configurationRoot));
    }

    /// <summary>
    /// Creates the configuration of a client whose settings file lies in a directory of its own.
    /// </summary>
    /// <param name="clientLog">The client log.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <param name="configurationPath">The directory of the client's settings file.</param>
    /// <param name="router">The router.</param>
    /// <param name="deviceDiscoveryQueue">The queue of the device discoveries.</param>
    /// <param name="username">The user of the client.</param>
    /// <param name="routerManaged">True, if the router manages the settings file (router mode).</param>
    /// <param name="debugSettings">The debug settings of the gateway.</param>
    public HConnectClientConfiguration(IGaldaRelClientLog clientLog, ILoggerFactory loggerFactory, string configurationPath, IHConnectRouter router,
        IDeviceDiscoveryQueue deviceDiscoveryQueue, string username, bool routerManaged, GatewayDebugSettings debugSettings)
        : this(clientLog, loggerFactory, router, deviceDiscoveryQueue, username, debugSettings)
    {
        ClientConfigurationPath = Path.GetFullPath(configurationPath ?? throw new ArgumentNullException(nameof(configurationPath)));
        RouterManaged = routerManaged;
    }

    private HConnectClientConfiguration(IGaldaRelClientLog clientLog, ILoggerFactory loggerFactory, IHConnectRouter router,
        IDeviceDiscoveryQueue deviceDiscoveryQueue, string username, GatewayDebugSettings debugSettings)
    {
        ClientLog = clientLog;
        LoggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        Router = router;
        DeviceDiscoveryQueue = deviceDiscoveryQueue;
        Username = username;
        DebugSettings = debugSettings;
        Logger = loggerFactory.CreateLogger<HConnectClientConfiguration>();
    }

    #endregion

    #region Services

    private IGaldaRelClientLog ClientLog { get; }
    private ILoggerFactory LoggerFactory { get; }
    private ILogger Logger { get; }
    private IHConnectRouter Router { get; }
    private IDeviceDiscoveryQueue DeviceDiscoveryQueue { get; }
    private IConfigurationRoot? ConfigurationRoot { get; set; }
    private ICcuGateway? Gateway { get; set; }

    /// <summary>
    /// The directory of the clients that holds this configuration.
    /// </summary>
    public IHConnectClientDirectory ClientDirectory { get; set; }

    #endregion

    #region Client and CCU

    /// <summary>
    /// The user of the client.
    /// </summary>
    public string Username { get; private set; }

    /// <summary>
    /// The directory of the client's files (settings and file cache).
    /// </summary>
    public string ClientConfigurationPath { get; private set; }

    /// <summary>
    /// True, if the router manages the client's settings file (router mode).
    /// </summary>
    public bool RouterManaged { get; private set; }

    /// <summary>
    /// The docker host of a self-hosted gateway.
    /// </summary>
    public string DockerHost { get; private set; } = "";

    /// <summary>
    /// The address under which the client's CCU is reached (its VPN address in router mode).
    /// </summary>
    public string VirtualAddress { get; set; }

    /// <summary>
    /// The host name or address of the CCU (XML-RPC/BIN-RPC interfaces).
    /// </summary>
    public string HomematicHostname { get; private set; } = "";

    /// <summary>
    /// The base URL of the CCU's XML-API add-on (ends with a slash).
    /// </summary>
    public string HomematicXmlApiUrl
    {
        get => _homematicXmlApiUrl;
        private set => _homematicXmlApiUrl = string.IsNullOrEmpty(value) || value.EndsWith('/') ? value ?? "" : value + "/";
    }

    /// <summary>
    /// The base address of the CCU's XML-API add-on.
    /// </summary>
    public Uri HomematicXmlApiUri => new(HomematicXmlApiUrl);

    /// <summary>
    /// The base URL of the CCU's Rega (tclrega.exe).
    /// </summary>
    public string HomematicTclRegaUrl { get; private set; } = "";

    /// <summary>
    /// The base address of the CCU's Rega (tclrega.exe).
    /// </summary>
    public Uri HomematicTclRegaUri => new(HomematicTclRegaUrl);

    public string CcuAuthUser { get; private set; } = "";
    public string CcuAuthPassword { get; private set; } = "";

    /// <summary>
    /// The XML-API token, sent as <c>sid</c>.
    /// </summary>
    public string XmlApiAuthorization { get; private set; } = "";

    /// <summary>
    /// True, if the device list is read from the XML-API instead of Rega.
    /// </summary>
    public bool UseXmlApiOnly { get; private set; }

    /// <summary>
    /// True, if the device discovery reads the lists of the last discovery from the file cache.
    /// </summary>
    public bool UseFileCache { get; private set; }

    /// <summary>
    /// The local XML-RPC interface address the CCU sends its events to.
    /// </summary>
    public string LocalRpcInterfaceAddress { get; private set; }

    /// <summary>
    /// The local BIN-RPC interface address the CCU sends its events to.
    /// </summary>
    public string LocalBinRpcInterfaceAddress { get; private set; }

    /// <summary>
    /// The debug settings of the gateway.
    /// </summary>
    public GatewayDebugSettings DebugSettings { get; }

    /// <summary>
    /// The Alexa sessions of the client.
    /// </summary>
    public AlexaSessionCache SessionCache { get; } = new();

    /// <summary>
    /// True, if the device discovery failed too often in a row.
    /// </summary>
    public bool TooManyDiscoveryFailues => _failedDeviceDiscoveries >= MaximumFailedDeviceDiscoveries;

    #endregion

    #region Alexa devices

    public string MasterUserScope { get; private set; } = "";
    public bool IncludeChannelsWithoutScope { get; private set; } = true;
    public bool IncludeWallswitches { get; private set; }
    public string CustomDeviceManufacturerName { get; private set; } = "HConnect";
    public string AlexaDeviceVersion { get; private set; } = "1.0";
    public string DeviceManufacturerPrefix { get; private set; } = "";
    public string DeviceDiscoveryUtterance { get; private set; } = "";
    public string DeviceDiscoveryDescription { get; private set; } = "";

    public HeaterConfiguration HeaterConfiguration { get; private set; } = new();
    public LouvreConfiguration LouvreConfiguration { get; private set; } = new();
    public RemoteControlConfig RemoteControlConfig { get; private set; } = new() { ExcludeRooms = new List<string>() };
    public RoomThermostateHandling RoomThermostateHandling { get; private set; } = new() { RoomsWithMoreThanOneWord = new List<string>() };

    /// <summary>
    /// The names of the CCU's functions (trades) by trade.
    /// </summary>
    public Dictionary<HomematicTradeEnum, string> HomematicTrades { get; private set; } = new();

    /// <summary>
    /// The trades by the names of the CCU's functions.
    /// </summary>
    public Dictionary<string, HomematicTradeEnum> HomematicTradesRevers { get; private set; } = new(StringComparer.OrdinalIgnoreCase);

    public List<SystemRoomName> SystemRoomNames { get; private set; } = new();
    public List<SystemFunctionName> SystemFunctionNames { get; private set; } = new();
    public List<ProblemWordDefinition> ProblemWords { get; private set; } = new();
    public List<WherePrefix> WherePrefixes { get; private set; } = new();
    public List<NameReversal> NameReversals { get; private set; } = new();
    public List<IgnoreChannelPattern> IgnoreChannelPatterns { get; private set; } = new();
    public List<SpecialRoomDeviceConfiguration> SpecialRoomDeviceConfiguration { get; private set; } = new();
    public List<CustomCommandSequence> CustomCommandSequences { get; private set; } = new();
    public List<ConfigurationProgram> ConfigurationPrograms { get; private set; } = new();
    public List<ConfigurationCustomChannelOption> ConfigurationCustomChannelOptions { get; private set; } = new();
    public List<ConfigurationQueryVariablesOption> ConfigurationQueryVariablesOptions { get; private set; } = new();
    public List<ConfigurationControlVariablesOption> ConfigurationControlVariablesOptions { get; private set; } = new();
    public List<VirtualEntertainmentDeviceOption> VirtualEntertainmentDevices { get; private set; } = new();
    public List<EntertainmentChannelOption> EntertainmentChannels { get; private set; } = new();

    #endregion

    #region Events and notifications

    public List<ConfigurationHomematicEventsOption> ConfigurationHomematicEventsOptions { get; private set; } = new();
    public List<ConfigurationIftttApiKeysOption> ConfigurationIftttApiKeysOptions { get; private set; } = new();
    public List<ConfigurationIftttEventsOption> ConfigurationIftttEventsOptions { get; private set; } = new();
    public List<ConfigurationPushoverApiKeysOption> ConfigurationPushoverApiKeysOptions { get; private set; } = new();
    public List<ConfigurationPushoverEventsOption> ConfigurationPushoverEventsOptions { get; private set; } = new();
    public List<ConfigurationSmsRecipientsOption> ConfigurationSmsRecipientsOptions { get; private set; } = new();
    public List<ConfigurationSmsEventsOption> ConfigurationSmsEventsOptions { get; private set; } = new();
    public List<ConfigurationDoorbellEventsOption> ConfigurationDoorbellEventsOptions { get; private set; } = new();

    /// <summary>
    /// The doorbell events by <c>{datapoint type}@{datapoint address}</c>.
    /// </summary>
    private ConcurrentDictionary<string, ConfigurationDoorbellEventsOption> DoorbellEvents { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Reading the settings

    /// <summary>
    /// Reads the settings from the configuration given to the constructor (self-hosted mode).
    /// </summary>
    /// <param name="configurationFilename">The settings file the configuration was read from.</param>
    /// <returns>True, if the settings name a CCU.</returns>
    public bool CreateConfigurationFromConfiguration(string configurationFilename)
    {
        if (ConfigurationRoot == null)
        {
            throw new InvalidOperationException("The configuration was not created from a configuration root");
        }

        ClientConfigurationPath = Path.GetDirectoryName(Path.GetFullPath(configurationFilename ?? SettingsFilename)) ?? Directory.GetCurrentDirectory();

        return ReadSettings(ConfigurationRoot);
    }

    /// <summary>
    /// Reads the settings from the client's settings file (<see cref="SettingsFilename"/> in <see cref="ClientConfigurationPath"/>)
    /// and, in router mode, watches the file for changes.
    /// </summary>
    /// <returns>True, if the file was read and names a CCU.</returns>
    public bool CreateConfigurationFromFile()
    {
        try
        {
            var configurationRoot = new ConfigurationBuilder()
                                    .SetBasePath(ClientConfigurationPath)
                                    .AddJsonFile(SettingsFilename, optional: false, reloadOnChange: false)
                                    .Build();

            if (!ReadSettings(configurationRoot))
            {
                return false;
            }
        }
        catch (Exception e) when (e is IOException or FormatException or InvalidOperationException or UnauthorizedAccessException)
        {
            Logger.LogError(e, "[{Username}] Unable to read the client configuration from {Path}", Username, ClientConfigurationPath);
            return false;
        }

        if (RouterManaged)
        {
            AttachWatcher();
        }

        return true;
    }

    private bool ReadSettings(IConfiguration configurationRoot)
    {
        var section = configurationRoot.GetSection(ConfigSectionNamesEnum.Configuration.ToString());

        if (string.IsNullOrEmpty(Username))
        {
            Username = section[nameof(Username)] ?? "";
        }

        HomematicHostname = section[nameof(HomematicHostname)] ?? "";
        HomematicXmlApiUrl = section[nameof(HomematicXmlApiUrl)] ?? (HomematicHostname.Length > 0 ? $"http://{HomematicHostname}/" : "");
        HomematicTclRegaUrl = section[nameof(HomematicTclRegaUrl)] ?? (HomematicHostname.Length > 0 ? $"http://{HomematicHostname}:8181/" : "");
        VirtualAddress ??= HomematicHostname;
        CcuAuthUser = section[nameof(CcuAuthUser)] ?? "";
        CcuAuthPassword = section[nameof(CcuAuthPassword)] ?? "";
        XmlApiAuthorization = section[nameof(XmlApiAuthorization)] ?? "";
        UseXmlApiOnly = section.GetValue(nameof(UseXmlApiOnly), UseXmlApiOnly);
        UseFileCache = section.GetValue(nameof(UseFileCache), UseFileCache);
        DockerHost = section[nameof(DockerHost)] ?? DockerHost;

        MasterUserScope = section[nameof(MasterUserScope)] ?? MasterUserScope;
        IncludeChannelsWithoutScope = section.GetValue(nameof(IncludeChannelsWithoutScope), IncludeChannelsWithoutScope);
        IncludeWallswitches = section.GetValue(nameof(IncludeWallswitches), IncludeWallswitches);
        CustomDeviceManufacturerName = section[nameof(CustomDeviceManufacturerName)] ?? CustomDeviceManufacturerName;
        AlexaDeviceVersion = section[nameof(AlexaDeviceVersion)] ?? AlexaDeviceVersion;
        DeviceManufacturerPrefix = section[nameof(DeviceManufacturerPrefix)] ?? DeviceManufacturerPrefix;
        DeviceDiscoveryUtterance = section[nameof(DeviceDiscoveryUtterance)] ?? DeviceDiscoveryUtterance;
        DeviceDiscoveryDescription = section[nameof(DeviceDiscoveryDescription)] ?? DeviceDiscoveryDescription;

        HeaterConfiguration = section.GetSection(ConfigSectionNamesEnum.HeaterConfiguration).Get<HeaterConfiguration>() ?? HeaterConfiguration;
        LouvreConfiguration = section.GetSection(ConfigSectionNamesEnum.LouvreConfiguration).Get<LouvreConfiguration>() ?? LouvreConfiguration;
        RemoteControlConfig = section.GetSection(ConfigSectionNamesEnum.RemoteControlConfig).Get<RemoteControlConfig>() ?? RemoteControlConfig;
        RemoteControlConfig.ExcludeRooms ??= new List<string>();
        RoomThermostateHandling = section.GetSection(ConfigSectionNamesEnum.RoomThermostateHandling).Get<RoomThermostateHandling>() ?? RoomThermostateHandling;
        RoomThermostateHandling.RoomsWithMoreThanOneWord ??= new List<string>();

        HomematicTrades = section.GetSection(ConfigSectionNamesEnum.HomematicTrades).Get<Dictionary<HomematicTradeEnum, string>>() ?? new Dictionary<HomematicTradeEnum, string>();
        HomematicTradesRevers = new Dictionary<string, HomematicTradeEnum>(StringComparer.OrdinalIgnoreCase);
        foreach (var trade in HomematicTrades.Where(t => !string.IsNullOrEmpty(t.Value)))
        {
            HomematicTradesRevers[trade.Value] = trade.Key;
        }

        SystemRoomNames = BindList<SystemRoomName>(section, ConfigSectionNamesEnum.SystemRoomNames);
        SystemFunctionNames = BindList<SystemFunctionName>(section, ConfigSectionNamesEnum.SystemFunctionNames);
        ProblemWords = BindList<ProblemWordDefinition>(section, ConfigSectionNamesEnum.ProblemWords);
        WherePrefixes = BindList<WherePrefix>(section, ConfigSectionNamesEnum.WherePrefixes);
        NameReversals = BindList<NameReversal>(section, ConfigSectionNamesEnum.NameReversals);
        IgnoreChannelPatterns = section.GetSection(ConfigSectionNamesEnum.IgnoreChannelPatterns).GetChildren()
                                       .Where(p => !string.IsNullOrEmpty(p[nameof(IgnoreChannelPattern.Pattern)]))
                                       .Select(p => new IgnoreChannelPattern(p[nameof(IgnoreChannelPattern.Pattern)], p[nameof(IgnoreChannelPattern.Description)] ?? ""))
                                       .ToList();
        SpecialRoomDeviceConfiguration = BindList<SpecialRoomDeviceConfiguration>(section, ConfigSectionNamesEnum.SpecialRoomDeviceConfiguration);
        CustomCommandSequences = BindList<CustomCommandSequence>(section, ConfigSectionNamesEnum.CustomCommandSequences);
        foreach (var customCommandSequence in CustomCommandSequences)
        {
            customCommandSequence.HomematicDeviceNames ??= new List<string>();
            customCommandSequence.Transformations ??= new List<CustomCommandSequenceTransformation>();
            customCommandSequence.Valid = customCommandSequence.HomematicDeviceNames.Any() && customCommandSequence.Transformations.Any();
        }

        ConfigurationPrograms = BindList<ConfigurationProgram>(section, ConfigSectionNamesEnum.ConfigurationPrograms);
        ConfigurationCustomChannelOptions = BindList<ConfigurationCustomChannelOption>(section, ConfigSectionNamesEnum.ConfigurationCustomChannelOptions);
        ConfigurationQueryVariablesOptions = BindList<ConfigurationQueryVariablesOption>(section, ConfigSectionNamesEnum.ConfigurationQueryVariablesOptions);
        ConfigurationControlVariablesOptions = BindList<ConfigurationControlVariablesOption>(section, ConfigSectionNamesEnum.ConfigurationControlVariablesOptions);
        VirtualEntertainmentDevices = BindList<VirtualEntertainmentDeviceOption>(section, ConfigSectionNamesEnum.VirtualEntertainmentDevices);
        EntertainmentChannels = BindList<EntertainmentChannelOption>(section, ConfigSectionNamesEnum.EntertainmentChannels);

        ConfigurationHomematicEventsOptions = BindList<ConfigurationHomematicEventsOption>(section, ConfigSectionNamesEnum.ConfigurationHomematicEventsOptions);
        ConfigurationIftttApiKeysOptions = BindList<ConfigurationIftttApiKeysOption>(section, ConfigSectionNamesEnum.ConfigurationIftttApiKeysOptions);
        ConfigurationIftttEventsOptions = BindList<ConfigurationIftttEventsOption>(section, ConfigSectionNamesEnum.ConfigurationIftttEventsOptions);
        ConfigurationPushoverApiKeysOptions = BindList<ConfigurationPushoverApiKeysOption>(section, ConfigSectionNamesEnum.ConfigurationPushoverApiKeysOptions);
        ConfigurationPushoverEventsOptions = BindList<ConfigurationPushoverEventsOption>(section, ConfigSectionNamesEnum.ConfigurationPushoverEventsOptions);
        ConfigurationSmsRecipientsOptions = BindList<ConfigurationSmsRecipientsOption>(section, ConfigSectionNamesEnum.ConfigurationSmsRecipientsOptions);
        ConfigurationSmsEventsOptions = BindList<ConfigurationSmsEventsOption>(section, ConfigSectionNamesEnum.ConfigurationSmsEventsOptions);
        ConfigurationDoorbellEventsOptions = BindList<ConfigurationDoorbellEventsOption>(section, ConfigSectionNamesEnum.ConfigurationDoorbellEventsOptions);
        DoorbellEvents = new ConcurrentDictionary<string, ConfigurationDoorbellEventsOption>(
            ConfigurationDoorbellEventsOptions.GroupBy(d => $"{d.DatapointType}@{d.DatapointAddress}", StringComparer.OrdinalIgnoreCase)
                                              .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrEmpty(HomematicHostname))
        {
            Logger.LogError("[{Username}] The client configuration names no CCU ({Section}:{Key})", Username, ConfigSectionNamesEnum.Configuration, nameof(HomematicHostname));
            return false;
        }

        return true;
    }

    private static List<T> BindList<T>(IConfigurationSection section, ConfigSectionNamesEnum sectionName)
        => section.GetSection(sectionName).Get<List<T>>() ?? new List<T>();

    #endregion

    #region Queries

    /// <summary>
    /// Gets the valid custom command sequences of a channel.
    /// </summary>
    /// <param name="channelName">The name of the channel.</param>
    public IEnumerable<CustomCommandSequence> GetCustomCommandSequences(string channelName)
        => CustomCommandSequences.Where(s => s.Valid && s.HomematicDeviceNames.Contains(channelName ?? "", StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Gets the valid custom command sequences of a channel of the state list.
    /// </summary>
    /// <param name="channel">The channel.</param>
    public IEnumerable<CustomCommandSequence> GetCustomCommandSequences(StatelistChannel channel)
        => GetCustomCommandSequences(channel?.Name);

    /// <summary>
    /// Gets the configured doorbell events.
    /// </summary>
    /// <param name="doorbellEventsOptions">The doorbell events by <c>{datapoint type}@{datapoint address}</c>.</param>
    /// <returns>True, if doorbell events are configured.</returns>
    public bool HasDoorbellEvents(out ConcurrentDictionary<string, ConfigurationDoorbellEventsOption> doorbellEventsOptions)
    {
        doorbellEventsOptions = DoorbellEvents;
        return !DoorbellEvents.IsEmpty;
    }

    /// <summary>
    /// Adds the CCU's basic authentication (if any is configured) to a HTTP client.
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    public void AddCcuAuthorization(HttpClient httpClient)
    {
        if (string.IsNullOrEmpty(CcuAuthUser))
        {
            return;
        }

        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{CcuAuthUser}:{CcuAuthPassword}"));
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
    }

    #endregion

    #region State

    /// <summary>
    /// Counts a failed device discovery.
    /// </summary>
    public void AddFailedDeviceDiscovery()
    {
        Interlocked.Increment(ref _failedDeviceDiscoveries);
    }

    /// <summary>
    /// Forgets the failed device discoveries (after a successful one).
    /// </summary>
    public void ClearFailedDeviceDiscoveries()
    {
        Interlocked.Exchange(ref _failedDeviceDiscoveries, 0);
    }

    /// <summary>
    /// Sets the gateway of the client.
    /// </summary>
    /// <param name="gateway">The gateway.</param>
    public void SetGateway(ICcuGateway gateway)
    {
        Gateway = gateway;
    }

    /// <summary>
    /// Stores the local RPC interface addresses the CCU sends its events to.
    /// </summary>
    /// <param name="rpcInterfaceAddress">The XML-RPC interface address.</param>
    /// <param name="binRpcInterfaceAddress">The BIN-RPC interface address.</param>
    public void StoreLocalRpcConfiguration(string rpcInterfaceAddress, string binRpcInterfaceAddress)
    {
        LocalRpcInterfaceAddress = rpcInterfaceAddress;
        LocalBinRpcInterfaceAddress = binRpcInterfaceAddress;
    }

    #endregion

    #region Watching the settings file

    /// <summary>
    /// Stops watching the client's settings file.
    /// </summary>
    public void RemoveWatcher()
    {
        lock (_watcherLock)
        {
            if (_watcher == null)
            {
                return;
            }

            _watcher.EnableRaisingEvents = false;
            _watcher.Changed -= OnSettingsFileChanged;
            _watcher.Created -= OnSettingsFileChanged;
            _watcher.Dispose();
            _watcher = null;
        }
    }

    /// <summary>
    /// Watches the client's settings file again.
    /// </summary>
    public void ReattachWatcher()
    {
        RemoveWatcher();
        AttachWatcher();
    }

    private void AttachWatcher()
    {
        lock (_watcherLock)
        {
            if (_watcher != null || string.IsNullOrEmpty(ClientConfigurationPath) || !Directory.Exists(ClientConfigurationPath))
            {
                return;
            }

            _watcher = new FileSystemWatcher(ClientConfigurationPath, SettingsFilename)
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName
            };
            _watcher.Changed += OnSettingsFileChanged;
            _watcher.Created += OnSettingsFileChanged;
            _watcher.EnableRaisingEvents = true;
        }
    }

    private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
    {
        // One change raises several events: the first one stops the watching, the new configuration watches again.
        lock (_watcherLock)
        {
            if (_watcher == null || !ReferenceEquals(sender, _watcher))
            {
                return;
            }
        }

        RemoveWatcher();
        _ = Task.Run(ApplyChangedSettingsAsync);
    }

    /// <summary>
    /// Sets up a new configuration and gateway of the client from the changed settings file and queues a device discovery.
    /// </summary>
    private async Task ApplyChangedSettingsAsync()
    {
        try
        {
            // let the writer finish the file
            await Task.Delay(TimeSpan.FromSeconds(1));

            Logger.LogInformation("[{Username}] The client configuration file changed. Setting up the client again", Username);
            var configuration = new HConnectClientConfiguration(ClientLog, LoggerFactory, ClientConfigurationPath, Router, DeviceDiscoveryQueue, Username, RouterManaged, DebugSettings);
            if (ClientDirectory == null || !configuration.CreateConfigurationFromFile())
            {
                Logger.LogError("[{Username}] The changed client configuration could not be read. The client keeps its configuration", Username);
                configuration.RemoveWatcher();
                AttachWatcher();
                return;
            }

            configuration.VirtualAddress = VirtualAddress;
            configuration.ClientDirectory = ClientDirectory;
            configuration.StoreLocalRpcConfiguration(LocalRpcInterfaceAddress, LocalBinRpcInterfaceAddress);

            var gateway = ClientDirectory.CreateGateway(configuration);
            gateway.ConfigFilename = Gateway?.ConfigFilename ?? Path.Combine(ClientConfigurationPath, SettingsFilename);
            gateway.RuntimeConfigFilename = Gateway?.RuntimeConfigFilename;
            gateway.AccountSecret = Gateway?.AccountSecret;
            gateway.LastSeen = DateTime.Now;
            gateway.LastPing = DateTime.Now;
            configuration.SetGateway(gateway);

            await ClientDirectory.InitializeGatewayWithConfigurationAsync(new ConfigurationChanges
            {
                OldUsername = Username,
                NewUsername = configuration.Username,
                Selfhosted = !RouterManaged,
                NewConfiguration = configuration,
                Gateway = gateway
            });

            Router.NotifyHomematicState(configuration.Username, HomematicStatusEnum.Connecting);
            DeviceDiscoveryQueue.Enqueue(configuration.Username, gateway);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "[{Username}] Setting up the client with the changed configuration failed", Username);
        }
    }

    #endregion
}
