/*
 * Wraps one remote RPC interface of a host for one user. The fluent With/For/At methods store the
 * credentials, the interface type and the names. Each remote operation asks the service provider
 * for a fresh XmlRpcMethodCall, sets interface, command and parameters, and executes it, passing
 * this client along. Init registers a callback url and sets the status flags that CheckAlive reads
 * to decide whether to ping, and ReceivedPong, called from outside, closes the loop that marks the
 * interface offline when no pong follows a ping. Device lists arrive as XML-RPC or, for CuxD, as
 * JSON and are parsed into the DevicesAndChannels store that Devices and Channels read, while
 * AddDeviceEventValue keeps the last value per device and event key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using GaldaRel.Models.ClientLog;
using GaldaRel.Network;
using GaldaRel.NetConfig;
using GaldaRel.XmlRpc.Enums;

namespace GaldaRel.XmlRpc
{
    /// <summary>
    /// Configure an instance with ForInterface, WithAuthorization, AtHomematicHost and ForUser
    /// before calling Init, because Init, the command methods and the logging read InterfaceType,
    /// Username and the stored credentials.
    /// </summary>
    public class RpcClient
    {

        /// <summary>
        /// Taken from DebugSettings.ForGateway in the constructor; Init asks it whether tracing is
        /// enabled for Username to choose between Information and Trace log level.
        /// </summary>
        private GatewayDebugSettings DebugSettings { get; set; }
        private IServiceProvider ServiceProvider { get; }
        private ILogger Logger { get; }

        /// <summary>
        /// The callback url last sent by Init; DeInit reuses it while Initialized is true and
        /// clears it afterwards.
        /// </summary>
        private string XmlRpcServerUrl { get; set; }
        private string AuthorizationUsername { get; set; }
        private string AuthorizationPassword { get; set; }
        /// <summary>
        /// Set by CheckAlive when a ping fails or no pong arrives within 30 seconds, cleared by
        /// Init and ReceivedPong; while it is true CheckAlive returns false without sending
        /// anything.
        /// </summary>
        private bool IsOffline { get; set; }
        
        public string HomematicHostname { get; private set; }
        public string InterfaceName { get; private set; }
        public BidCosInterface InterfaceType { get; private set; }
        public string Username { get; private set; }

        /// <summary>
        /// Written by Init from the result of its init call; DeInit resets Initialized to false.
        /// CanBeObserved decides whether CheckAlive pings at all.
        /// </summary>
        public bool Initialized { get; private set; }
        public bool Unauthorized { get; private set; }
        public bool CanBeObserved { get; private set; }
        public bool Unavailable { get; private set; }
        
        /// <summary>
        /// Walks the XML-RPC result tree array &gt; data &gt; value &gt; struct &gt; member and
        /// turns each struct into one RpcStructProperties handed to DevicesAndChannels. Nodes with
        /// other names, text nodes included, are skipped at every level, so they do not stop the
        /// walk.
        /// </summary>
        private void AddDevicesAndChannels(IEnumerable<System.Xml.XmlNode> xmlNodes)
        {
            if(xmlNodes == null) return;
            
            // Element names of the XML-RPC structure; name and nameValue are the two children
            // expected inside each member.
            const string arrayName = "array";
            const string valueName = "value";
            const string structName = "struct";
            const string memberName = "member";
            const string dataName = "data";
            
            const string name = "name";
            const string nameValue = "value";
            const string valueArray = "array";
            const string valueI4 = "i4";
            const string valueBoolean = "boolean";

            foreach (var xmlResultNode in xmlNodes)
            {
                if(xmlResultNode.Name != arrayName) continue;
                var dataNodes = xmlResultNode.ChildNodes;
                for (int dataNodeIndex = 0; dataNodeIndex < dataNodes.Count; dataNodeIndex++)
                {
                    var dataNode = dataNodes.Item(dataNodeIndex);
                    if(dataNode == null) continue;
                    if(dataNode.Name != dataName) continue;
                    
                    var valueNodes = dataNode.ChildNodes;
                    for (int valueNodeIndex = 0; valueNodeIndex < valueNodes.Count; valueNodeIndex++)
                    {
                        var valueNode = valueNodes.Item(valueNodeIndex);
                        if(valueNode == null || valueNode.Name != valueName) continue;
                        
                        var structNodes = valueNode.ChildNodes;
                        for (int structChildNodeIndex = 0; structChildNodeIndex < structNodes.Count; structChildNodeIndex++)
                        {
                            var structChildNode = structNodes.Item(structChildNodeIndex);
                            if(structChildNode == null || structChildNode.Name != structName) continue;
                            
                            var memberNodes = structChildNode.ChildNodes;
                            // A new property bag per struct, so each struct becomes exactly one
                            // entry even when none of its members produced a property.
                            var rpcStructProperty = new RpcStructProperties();
                            for (int memberNodeIndex = 0; memberNodeIndex < memberNodes.Count; memberNodeIndex++)
                            {
                                var memberNode = memberNodes.Item(memberNodeIndex);
                                if(memberNode == null || memberNode.Name != memberName) continue;
                                
                                var memberValueNodes = memberNode.ChildNodes;
                                // nodeName carries the member's name from its name child to its
                                // value child, so this relies on name appearing before value
                                // within a member.
                                string nodeName = String.Empty;

                                for (int memberValueNodeIndex = 0; memberValueNodeIndex < memberValueNodes.Count; memberValueNodeIndex++)
                                {
                                    var memberValueNode = memberValueNodes.Item(memberValueNodeIndex);

                                    switch (memberValueNode?.Name ?? "")
                                    {
                                        case name:
                                            nodeName = memberValueNode.FirstChild.Value;
                                            break;
                                        case nameValue:
                                            // An empty value element stores the key with a null
                                            // value; continue moves on to the next child of this
                                            // member.
                                            if (memberValueNode.HasChildNodes == false)
                                            {
                                                rpcStructProperty.AddProperty(nodeName, null);
                                                continue;
                                            }
                                            
                                            // When the first child has no children of its own, as
                                            // the text node in <value>ABC</value>, its Value is
                                            // stored as is, here the string ABC.
                                            if (memberValueNode.FirstChild?.HasChildNodes == false)
                                            {
                                                var nestedValue = memberValueNode.FirstChild.Value;
                                                rpcStructProperty.AddProperty(nodeName, nestedValue);
                                            }
                                            else
                                            {
                                                // Otherwise the first child is a typed element:
                                                // <i4>5</i4> stores the int 5, boolean text stores
                                                // true for any nonzero number so
                                                // <boolean>1</boolean> gives true, array values are
                                                // not stored, and any other element name adds
                                                // nothing for this member.
                                                switch (memberValueNode.FirstChild?.Name ?? "")
                                                {
                                                    case valueArray:
                                                        break;
                                                    case valueI4:
                                                        var valueI4String = memberValueNode.ChildNodes[0]?.FirstChild?.Value ?? "";
                                                        rpcStructProperty.AddProperty(nodeName, Convert.ToInt32(valueI4String));
                                                        break;
                                                    case valueBoolean:
                                                        var valueBooleanString = memberValueNode.ChildNodes[0]?.FirstChild?.Value ?? "";
                                                        rpcStructProperty.AddProperty(nodeName, Convert.ToInt32(valueBooleanString) != 0);
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            
                            // Every struct found is added, tagged with the current InterfaceType.
                            DevicesAndChannels.AddDeviceOrChannel(rpcStructProperty, InterfaceType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// JSON counterpart of the XML walk: forwards each already deserialized entry to the same
        /// store.
        /// </summary>
        private void AddDevicesAndChannels(IEnumerable<RpcDeviceOrChannel> devicesAndChannels)
        {
            if(devicesAndChannels == null) return;
            
            foreach (var deviceOrChannel in devicesAndChannels)
            {
                DevicesAndChannels.AddDeviceOrChannel(deviceOrChannel, InterfaceType);
            }
        }
        
        
        /// <summary>
        /// Both lists are read from DevicesAndChannels on every access, so they show the state left
        /// by the latest AddDevicesAndChannels run.
        /// </summary>
        public List<RpcDevice> Devices => DevicesAndChannels.GetDevices();
        public List<RpcChannel> Channels => DevicesAndChannels.GetChannels();


        /// <summary>
        /// Parses the raw text of a device list response into the store. A failed result or the
        /// plain text UNAVAILABLE leaves the store untouched; otherwise CleanupDevicesAndChannels
        /// runs before any entry of the new response is added, and the full response is logged
        /// under DeviceDiscovery.
        /// </summary>
        public void AddDevicesAndChannels(IGaldaRelClientLogger clientLogger, RpcCommandResult deviceResult)
        {
            if(deviceResult.HasFailure) return;
            if (deviceResult.Result.Equals("UNAVAILABLE", StringComparison.OrdinalIgnoreCase)) return;
            
            DevicesAndChannels.CleanupDevicesAndChannels();
            
            switch (InterfaceType)
            {
                case BidCosInterface.BidCosRf:
                case BidCosInterface.BidCosWired:
                case BidCosInterface.VirtualDevices:
                case BidCosInterface.HmIp:
                case BidCosInterface.Hvl:
                    clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, $"Deserializing Devices and Channels of interface {InterfaceType}: {deviceResult.Result}");
                    // XML interfaces: the body is deserialized into XmlRpcMethodResponse and the
                    // value of its first parameter is cast to a sequence of XmlNode; if the cast
                    // fails it yields null and the private overload returns without adding
                    // anything.
                    var xmlRpcResponseSerializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlRpcMethodResponse));
                    var xmlReader = new StringReader(deviceResult.Result);
                    
                    if(xmlRpcResponseSerializer.Deserialize(xmlReader) is XmlRpcMethodResponse xmlRpcResponse)
                    {
                        var xmlResultNodes = xmlRpcResponse.Parameters.Values.First().Value as IEnumerable<System.Xml.XmlNode>;
                        AddDevicesAndChannels(xmlResultNodes);
                    }
                    break;


                case BidCosInterface.CuxD:
                    // CuxD answers in JSON; FixCuxDResponse rewrites its tail before the text is
                    // logged and parsed.
                    deviceResult.FixCuxDResponse();
                    clientLogger.Log(LogEntryActionTypeEnum.DeviceDiscovery, $"Deserializing Devices and Channels of interface {InterfaceType}: {deviceResult.Result}");

                    // With MissingMemberHandling.Error, any JSON member without a matching
                    // property on the target types makes DeserializeObject throw instead of being
                    // ignored.
                    var settings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error
                    };
                    var devicesAndChannelsResult = JsonConvert.DeserializeObject<BinRpcDevicesAndChannelsResponse>(deviceResult.Result, settings);
                    AddDevicesAndChannels(devicesAndChannelsResult.DevicesAndChannels);
                    break;

                // Unknown and any unlisted interface type throw, after the store has already been
                // cleaned up.
                case BidCosInterface.Unknown:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Last seen value per device address and event key, used only by AddDeviceEventValue.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, string>> DeviceEventKeyValues { get; } = new ();

        /// <summary>
        /// Stores the value and returns true when it is new or differs from the stored one, and
        /// returns false when it equals it. For address A and key STATE: storing true gives true,
        /// storing true again gives false, then storing false gives true. The inner dictionary for
        /// a new address is created on first use.
        /// </summary>
        public bool AddDeviceEventValue(string deviceAddress, string eventKey, string eventValue)
        {
            var eventKeyValueDictionary = DeviceEventKeyValues.GetOrAdd(deviceAddress, new ConcurrentDictionary<string, string>());
            if (eventKeyValueDictionary.TryGetValue(eventKey, out var existingValue) && existingValue == eventValue)
            {
                return false;
            }
            eventKeyValueDictionary.AddOrUpdate(eventKey, eventValue, (_, _) => eventValue);
            return true;
        }

        /// <summary>
        /// Each command method builds a fresh XmlRpcMethodCall, disposes it when done and passes
        /// this client with a timeout in milliseconds: 3000 here, 60000 for ListDevices, 5000 for
        /// ping and ReportValueUsage.
        /// </summary>
        public async Task<RpcCommandResult> GetMetadata(string address, string metadataName)
        {
            var parameters = XmlRpcParams.GetMetadata(address, metadataName);
            using var methodCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                .ForInterface(InterfaceType)
                .WithCommand(XmlRpcClientCommand.GetMetadata)
                .WithParameters(parameters);

            return await methodCall.Execute(AuthorizationUsername, AuthorizationPassword, this, 3000);
        }

        public async Task<RpcCommandResult> ListDevices()
        {
            using var methodCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                .ForInterface(InterfaceType)
                .WithCommand(XmlRpcClientCommand.ListDevices);

            return await methodCall.Execute(AuthorizationUsername, AuthorizationPassword, this, 60000);
        }
        
        /// <summary>
        /// Unregisters the callback by sending Init with the server url and an empty interface
        /// name. An initialized client uses the stored XmlRpcServerUrl; otherwise the url is
        /// rebuilt from rpcServerUrl the way Init builds it, and an empty url, an invalid address
        /// or an unknown interface ends with an already completed task. Awaiting the method only
        /// starts the work, and the returned Task completes when the call has finished.
        /// </summary>
        public async Task<Task> DeInit(string rpcServerUrl, string urlPostfix, string dockerHost)
        {
            var serverUrl = rpcServerUrl;
            if(!Initialized)
            {
                if (string.IsNullOrEmpty(serverUrl))
                {
                    return Task.CompletedTask;
                }

                var hconnectIpAddress = HConnectIpAddress.ValidateAndCreateIpV4(rpcServerUrl, dockerHost);
                if (!hconnectIpAddress.IsValid)
                {
                    return Task.CompletedTask;
                }
                
                switch (InterfaceType)
                {
                    case BidCosInterface.BidCosRf: serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix; break;
                    case BidCosInterface.HmIp: serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix; break;
                    case BidCosInterface.Hvl: serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix; break;
                    case BidCosInterface.BidCosWired: serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix; break;
                    case BidCosInterface.VirtualDevices: serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix; break;
                    case BidCosInterface.CuxD: serverUrl = "xmlrpc_bin://" + hconnectIpAddress.IpAddressAndPortString; break;
                    case BidCosInterface.Unknown: return Task.CompletedTask;
                    default: return Task.CompletedTask;
                }
            } else serverUrl = XmlRpcServerUrl;

            var task = await Task.Factory.StartNew(async () =>
            {
                Logger.LogTrace("Deinitializing xml rpc server for interface '{Interface}' at '{ServerUrl}'", InterfaceType, serverUrl);
                var parameters = XmlRpcParams.Init(serverUrl, string.Empty);
                using var deInitCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                    .ForInterface(InterfaceType)
                    .WithCommand(XmlRpcClientCommand.Init)
                    .WithParameters(parameters);

                var result = await deInitCall.Execute(AuthorizationUsername, AuthorizationPassword, this, 2000, true);
                // Initialized and XmlRpcServerUrl are reset whether or not the call succeeded;
                // only the log message depends on the result.
                Initialized = false;
                XmlRpcServerUrl = string.Empty;

                if (!result.HasFailure)
                {
                    Logger.LogTrace("Xml rpc server successfully deinitialized for interface '{Interface}' at '{ServerUrl}'", InterfaceType, serverUrl);
                }
                else
                {
                    Logger.LogError("Failed to deinitialize Xml rpc server for interface '{Interface}' at '{ServerUrl}': {Error}", InterfaceType, serverUrl, result.ErrorMessage);
                }
            });

            return task;
        }


        private string AliveCheckServerUrl { get; set; }

        /// <summary>
        /// Registers the callback url for this interface and records the outcome. An empty url, an
        /// invalid address or an unknown interface returns a completed false task at once.
        /// Otherwise awaiting the method only starts the call, and the returned inner
        /// Task&lt;bool&gt; yields true when the init call reported no failure, and false on
        /// failure or on any exception.
        /// </summary>
        public async Task<Task<bool>> Init(string rpcServerUrl, string urlPostfix, string dockerHost)
        {
            var serverUrl = rpcServerUrl;
            if(string.IsNullOrEmpty(serverUrl))  
            {
                Logger.LogWarning("===> Cannot initialize RpcClient with empty server url");
                return Task.FromResult(false);
            }
            
            var hconnectIpAddress = HConnectIpAddress.ValidateAndCreateIpV4(rpcServerUrl, dockerHost);
            if (!hconnectIpAddress.IsValid)
            {
                Logger.LogWarning("===> Cannot initialize RpcClient with invalid Ip-Address. ServerUrl: {Server}, DockerHost: {Docker}", rpcServerUrl, dockerHost);
                return Task.FromResult(false);
            }
                
            Logger.LogTrace("Initialize RpcClient initiated for server url '{Server}' at docker host: {Docker}", rpcServerUrl, dockerHost);

            // Timeout for the init call: 15 s for BidCosRf and VirtualDevices and 3 s for the
            // others, passed on as milliseconds.
            int timeoutSeconds = 3; 
            switch (InterfaceType)
            {
                case BidCosInterface.BidCosRf:
                    serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix;
                    timeoutSeconds = 15;
                    break;
                case BidCosInterface.Hvl:
                    serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix;
                    break;
                case BidCosInterface.HmIp:
                    serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix;
                    break;
                case BidCosInterface.BidCosWired:
                    serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix;
                    break;
                case BidCosInterface.VirtualDevices:
                    serverUrl = "http://" + hconnectIpAddress.IpAddressAndPortString + urlPostfix;
                    timeoutSeconds = 15;
                    break;
                case BidCosInterface.CuxD:
                    serverUrl = "xmlrpc_bin://" + hconnectIpAddress.IpAddressAndPortString;
                    break;
                case BidCosInterface.Unknown:
                default:
                    Logger.LogWarning("===> Cannot initialize RpcClient for Unknown BidCosInterface: {Interface}", InterfaceType);
                    return Task.FromResult(false);
            }

            var task = await Task.Factory.StartNew(async () =>
            {
                try
                {
                    var enableTrace = DebugSettings.EnabledForUser(Username);
                    if (enableTrace)
                    {
                        Logger.LogInformation("Initializing xml rpc server for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}", InterfaceType, serverUrl, HomematicHostname);
                    }
                    else
                    {
                        Logger.LogTrace("Initializing xml rpc server for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}", InterfaceType, serverUrl, HomematicHostname);
                    }
                    
                    var parameters = XmlRpcParams.Init(serverUrl, InterfaceName);
                    using var initCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                        .ForInterface(InterfaceType)
                        .WithCommand(XmlRpcClientCommand.Init)
                        .WithParameters(parameters);
                
                    var result = await initCall.Execute(AuthorizationUsername, AuthorizationPassword, this, timeoutSeconds * 1000, true);
                    // All status fields are written from this one result, so they match the last
                    // Init even when it failed.
                    AliveCheckServerUrl = serverUrl;
                    IsOffline = false;
                    Initialized = !result.HasFailure;
                    Unauthorized = result.Unauthorized;
                    // The is pattern binds before &&, so only BidCosRf, BidCosWired or HmIp count
                    // as observable, and only when init succeeded and the result was neither
                    // unauthorized nor UNAVAILABLE; Hvl, VirtualDevices and CuxD are never pinged
                    // by CheckAlive.
                    CanBeObserved = InterfaceType is BidCosInterface.BidCosRf or BidCosInterface.BidCosWired or BidCosInterface.HmIp && Initialized && !Unauthorized && !result.Unavailable;
                    Unavailable = result.Unavailable;
                    XmlRpcServerUrl = serverUrl;
                
                    if (Initialized)
                    {
                        if (enableTrace)
                        {
                            Logger.LogInformation("Xml rpc server successfully initialized for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}", InterfaceType, serverUrl, HomematicHostname);
                        }
                        else
                        {
                            Logger.LogTrace("Xml rpc server successfully initialized for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}", InterfaceType, serverUrl, HomematicHostname);
                        }
                        return true;
                    }
                
                    Logger.LogError("Failed to initialize Xml rpc server for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}: {Error}", InterfaceType, serverUrl, HomematicHostname, result.ErrorMessage);
                    return false;
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to initialize Xml rpc server for interface '{Interface}' at '{ServerUrl}' for {HomematicHostname}", InterfaceType, serverUrl, HomematicHostname);
                    return false;
                }
            });

            return task;
            
        }

        /// <summary>
        /// Minimum gap between two pings, fixed in the constructor.
        /// </summary>
        private int AliveIntervalSeconds { get; set; }

        /// <summary>
        /// Guards IsOffline and PongReceived, which CheckAlive, ReceivedPong and the delayed pong
        /// check change from different threads.
        /// </summary>
        private object LockObject { get; set; } = new object();
        private DateTime LastAliveCheck { get; set; }
        private bool PongReceived { get; set; }

        /// <summary>
        /// Called when the interface answers a ping; it sets the flag that the 30 second check
        /// started by CheckAlive reads, and clears the offline state right away.
        /// </summary>
        public void ReceivedPong()
        {
            lock (LockObject)
            {
                PongReceived = true;
                IsOffline = false;
            }
            
            Logger.LogInformation("[{Username}] Received pong from rpc interface '{Interface}'", Username, InterfaceType);
        }
        
        /// <summary>
        /// Returns false only when the interface is already offline or the ping just failed. It
        /// returns true without network traffic when CanBeObserved is false or AliveIntervalSeconds
        /// have not passed since LastAliveCheck; because the constructor sets LastAliveCheck to
        /// now, the first ping goes out only after one full interval. After a successful send, a
        /// background task waits 30 s and marks the client offline unless ReceivedPong ran in the
        /// meantime, so that verdict shows up on the next call.
        /// </summary>
        public async Task<bool> CheckAlive()
        {
            lock (LockObject)
            {
                if (IsOffline)
                {
                    return false;
                }
                
                //if interface can't be observed ( dont support observation via ping or unauthorized or not initialized ) or it is not yet time to check again
                if (!CanBeObserved || LastAliveCheck.AddSeconds(AliveIntervalSeconds) > DateTime.UtcNow)
                {
                    return true;
                }
                
                // Cleared under the lock before sending, so only a pong arriving after this point
                // counts for this round.
                PongReceived = false;
            }
            
            LastAliveCheck = DateTime.UtcNow;
            
            // The ping identifier joins a fixed prefix, the interface type and the user, for
            // example HConnect.HmIp.u for user u.
            var parameters = XmlRpcParams.Ping($"HConnect.{InterfaceType}.{Username}");
            using var pingCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                .ForInterface(InterfaceType)
                .WithCommand(XmlRpcClientCommand.Ping)
                .WithParameters(parameters);
            
            var result = await pingCall.Execute(AuthorizationUsername, AuthorizationPassword, this, 5000);
            if (result.Unauthorized || result.HasFailure)
            {
                lock (LockObject)
                {
                    IsOffline = true;
                }

                Logger.LogError("[{Username}] Unable to send ping command to rpc interface '{Interface}'. Marked as OFFLINE", Username, InterfaceType);
                return false;
            }

            Logger.LogInformation("[{Username}] Sent ping to rpc interface '{Interface}'", Username, InterfaceType);
            // Not awaited: CheckAlive returns true at once, and this task applies the timeout
            // verdict later.
            Task.Run(async () =>
            {
                await Task.Delay(30 * 1000);
                
                lock (LockObject)
                {
                    IsOffline = !PongReceived;
                    if (IsOffline)
                    {
                        Logger.LogWarning("[{Username}] Detected rpc event interface ping timeout on '{Interface}'. Marked as OFFLINE", Username, InterfaceType);
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Sends the reference count for one property of a channel to the interface.
        /// </summary>
        public async Task<RpcCommandResult> ReportValueUsage(string channelAddress, string propertyName, int refCounter)
        {
            var parameters = XmlRpcParams.ReportValueUsage(channelAddress, propertyName, refCounter);
            using var subscribeCall = ServiceProvider.GetRequiredService<XmlRpcMethodCall>()
                .ForInterface(InterfaceType)
                .WithCommand(XmlRpcClientCommand.ReportValueUsage)
                .WithParameters(parameters);

            return await subscribeCall.Execute(AuthorizationUsername, AuthorizationPassword, this, 5000);
        }

        /// <summary>
        /// The fluent setters return this so they can be chained; they only store values and send
        /// nothing.
        /// </summary>
        public RpcClient WithAuthorization(string authorizationUsername, string authorizationPassword)
        {
            AuthorizationUsername = authorizationUsername;
            AuthorizationPassword = authorizationPassword;
            return this;
        }

        public RpcClient ForInterface(BidCosInterface interfaceType, string interfaceName)
        {
            InterfaceName = interfaceName;
            InterfaceType = interfaceType;
            return this;
        }

        public RpcClient AtHomematicHost(string homematicHostname)
        {
            HomematicHostname = homematicHostname;
            return this;
        }

        public RpcClient ForUser(string username)
        {
            Username = username;
            return this;
        }



        /// <summary>
        /// Both dependencies are required. AliveIntervalSeconds is 90 under an attached debugger;
        /// otherwise it is 300 plus a random 0 to 179, giving 300 to 479 seconds.
        /// </summary>
        public RpcClient(IServiceProvider serviceProvider, ILogger<RpcClient> logger)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            DebugSettings = GaldaRel.XmlRpc.DebugSettings.ForGateway();
            AliveIntervalSeconds = System.Diagnostics.Debugger.IsAttached ? 90 : 300 + new Random().Next(0, 180);
            LastAliveCheck = DateTime.UtcNow;
        }
        
        
        /// <summary>
        /// The store filled by both AddDevicesAndChannels overloads and read by Devices and
        /// Channels.
        /// </summary>
        private RpcDevicesAndChannels DevicesAndChannels { get; } = new ();
    }
}
