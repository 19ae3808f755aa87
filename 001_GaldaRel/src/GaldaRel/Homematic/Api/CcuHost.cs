/*
 * Decides whether a Homematic CCU at a configured address can be used, by running checks in
 * stages: an ICMP ping, TCP connects to a fixed set of ports, an HTTP GET to the XmlApi version
 * endpoint, and a POST of a test Rega script to TclRega whose JSON reply must say "OK". The fluent
 * methods OfAddress, WithCcuCredentials and WithLog configure the instance. An address must be set
 * before any check runs, because each check calls EnsureConfigured first. CompleteCheckAsync runs
 * the stages in order and skips the later stages once one fails. Each stage writes its outcome
 * into the public state properties, and messages gathered in Log are written out at debug level at
 * the end.
 */
using GaldaRel.Homematic.Rega.Enums;
using GaldaRel.Homematic.Rega.Interfaces;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GaldaRel.Homematic.Api
{
    /// <summary>
    /// The instance keeps per-host state in its properties between calls, so one instance stands
    /// for one configured host.
    /// </summary>
    [AutoRegisterTransient(typeof(ICcuHost))]
    public class CcuHost : BaseDiServiceLoggable, ICcuHost
    {
        #region Enums

        /// <summary>
        /// Outcome of the ping stage, set by ReachableCheckAsync; Connected is set only for an
        /// IPStatus.Success reply.
        /// </summary>
        public enum ConnectivityFailureEnum
        {
            Connected,
            InternalFailure,
            NetworkNotReachable,
            HostNotReachable,
            HostTimeout
        }

        /// <summary>
        /// Each member's value is the TCP port number itself. SinglePortCheckAsync casts the int
        /// port back to this enum, and HostInterfaces is keyed by it, so every value must be unique
        /// and equal to the port that is probed.
        /// </summary>
        private enum HostInterfaceEnum
        {
            Default = 80,
            TclRega = 8181,
            BidCosRf = 2001,
            Hvl = 8301,
            BidCosWired = 2000,
            HmIp = 2010,
            Virtual = 9292,
            CuxD = 8701
        }

        #endregion

        #region Classes

        /// <summary>
        /// Shape of the JSON reply from the TclRega test script; only Result is read, and it must
        /// equal "OK" exactly, case-sensitive.
        /// </summary>
        private class TclRegaTestResult
        {
            public string Result { get; set; }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Timeout in milliseconds passed to Ping.Send; a reply slower than this comes back as
        /// TimedOut and is reported as HostTimeout.
        /// </summary>
        private const int PingTimeoutMs = 350;

        #endregion

        #region Repository

        #region Fields

        /// <summary>
        /// Payload sent with every ping: the four UTF-8 bytes of the literal, created once per
        /// instance.
        /// </summary>
        private readonly byte[] _pingBuffer = "PING"u8.ToArray();

        #endregion

        #region Properties

        /// <summary>
        /// Collects messages only while IncludeLog is true; nothing in this class clears it, so
        /// repeated checks on one instance keep appending.
        /// </summary>
        private List<string> Log { get; } = new List<string>();

        /// <summary>
        /// Per-port entries used by PortCheckAsync. The mandatory flag decides whether an
        /// unreachable port fails the port check: Default, TclRega, BidCosRf and Virtual are
        /// mandatory, the other four are optional. reachable starts false and is filled in from the
        /// probe results.
        /// </summary>
        private Dictionary<HostInterfaceEnum, (HostInterfaceEnum port, bool mandatory, string displayName, bool
            reachable)> HostInterfaces { get; set; } = new Dictionary<HostInterfaceEnum, (HostInterfaceEnum port, bool
            mandatory, string
                displayName, bool
            reachable)>
            {
                {
                    HostInterfaceEnum.Default,
                    (HostInterfaceEnum.Default, true, nameof(HostInterfaceEnum.Default) + " port", false)
                }, {
                    HostInterfaceEnum.TclRega,
                    (HostInterfaceEnum.TclRega, true, nameof(HostInterfaceEnum.TclRega) + " port", false)
                }, {
                    HostInterfaceEnum.BidCosRf,
                    (HostInterfaceEnum.BidCosRf, true, nameof(HostInterfaceEnum.BidCosRf) + " port", false)
                }, {
                    HostInterfaceEnum.Hvl,
                    (HostInterfaceEnum.Hvl, false, "Homematic Virtual Layer port", false)
                }, {
                    HostInterfaceEnum.BidCosWired,
                    (HostInterfaceEnum.BidCosWired, false, nameof(HostInterfaceEnum.BidCosWired) + " port", false)
                }, {
                    HostInterfaceEnum.HmIp,
                    (HostInterfaceEnum.HmIp, false, "HmIP port", false)
                }, {
                    HostInterfaceEnum.Virtual,
                    (HostInterfaceEnum.Virtual, true, "Virtual Devices port", false)
                }, {
                    HostInterfaceEnum.CuxD,
                    (HostInterfaceEnum.CuxD, false, nameof(HostInterfaceEnum.CuxD) + " port", false)
                }
            };

        /// <summary>
        /// Switched on by WithLog or by CompleteCheckAsync's includeLog argument; while false,
        /// AddLog discards messages.
        /// </summary>
        private bool IncludeLog { get; set; }

        private string Address { get; set; }

        /// <summary>
        /// Credentials for Basic authentication; CreateHostClient adds the header only when both
        /// the user name and the password are non-empty.
        /// </summary>
        private string CcuUsername { get; set; }
        private string CcuPassword { get; set; }

        private string XmlApiAuthorization { get; set; }

        /// <summary>
        /// Only requires a non-empty address; its format is not checked here, so a bad host fails
        /// later, inside the individual checks.
        /// </summary>
        private bool IsConfigured => !string.IsNullOrEmpty(Address);

        /// <summary>
        /// Both base URLs use plain HTTP. The TclRega URL hard-codes 8181, the same number as
        /// HostInterfaceEnum.TclRega.
        /// </summary>
        private string HomematicBaseUrl => "http://" + Address + "/";
        private string HomematicTclRegaUrl => "http://" + Address + ":8181/";
        /// <summary>
        /// Relative paths resolved against the client's BaseAddress, which always ends in "/".
        /// </summary>
        private static string VersionUrl => "/addons/xmlapi/version.cgi";
        private static string TclRegaUrl => "/tclrega.exe";

        /// <summary>
        /// Set to true on a successful ping; this class never sets it back to false.
        /// </summary>
        public bool IsReachable { get; private set; }
        public ConnectivityFailureEnum ConnectivityFailure { get; private set; }

        /// <summary>
        /// Result of the last PortCheckAsync: true only when no mandatory entry left in
        /// HostInterfaces is unreachable.
        /// </summary>
        public bool MandatoryPortsAvailable { get; private set; }

        /// <summary>
        /// One message per failed mandatory port, e.g. "[TclRega:8181]: Port is unavailable"; the
        /// list is empty after a successful port check.
        /// </summary>
        public List<string> PortFailures { get; private set; } = new List<string>();

        /// <summary>
        /// Shared by XmlApiCheck and TclRegaCheck, so they reflect whichever ran last;
        /// AccessFailures holds at most one message.
        /// </summary>
        public bool IsAccessable { get; private set; }
        public List<string> AccessFailures { get; private set; } = new List<string>();

        #endregion

        #endregion

        #region Methods

        #region Private

        /// <summary>
        /// Throws before any network work starts, so callers fail fast when OfAddress was never
        /// called or was given an empty string.
        /// </summary>
        private void EnsureConfigured()
        {
            if (!IsConfigured) throw new InvalidOperationException("The Ccu host object is not configured properly");
        }

        /// <summary>
        /// Exceptions from Close are swallowed, so the finally block in SinglePortCheckAsync cannot
        /// replace the probe result with an exception.
        /// </summary>
        private static void CloseTcpClient(TcpClient tcpClient)
        {
            if (tcpClient == null) return;
            try
            {
                tcpClient.Close();
            }
            catch (Exception)
            {
                //Nothing to do here
            }
        }


        /// <summary>
        /// Probes one port with a full TCP connect and closes the socket straight away. Any
        /// exception, such as a refused connection or an unresolvable host, yields false. No
        /// timeout or cancellation is applied here, so a silent host holds the probe for as long as
        /// the connect attempt lasts.
        /// </summary>
        private async Task<(HostInterfaceEnum port, bool state)> SinglePortCheckAsync(int port)
        {
            TcpClient tcpClient = null;
            try
            {
                tcpClient = new TcpClient();
                await tcpClient.ConnectAsync(Address, port);
                var state = tcpClient.Connected;
                return ((HostInterfaceEnum)port, state);
            }
            catch (Exception)
            {
                return ((HostInterfaceEnum)port, false);
            }
            finally
            {
                CloseTcpClient(tcpClient);
            }
        }

        /// <summary>
        /// Builds an HttpClient for one check from the factory's "TrustedCCU" registration. It sets
        /// the base URL, clears Accept headers and adds an optional timeout in seconds. When both
        /// credentials are present it adds a Basic Authorization header.
        /// </summary>
        private HttpClient CreateHostClient(string baseUrl, int? timeoutSeconds = null)
        {
            //make sure the class is configured
            EnsureConfigured();

            //prepare authentication
            string authentication = null;
            if (!string.IsNullOrEmpty(CcuUsername) && !string.IsNullOrEmpty(CcuPassword))
            {
                // The header value is "user:password" as ISO-8859-1 bytes, Base64-encoded; for
                // user "a" and password "b" the bytes of "a:b" encode to "YTpi".
                authentication = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1")
                    .GetBytes(CcuUsername + ":" + CcuPassword));
            }

            //prepare the http client
            var client = ServiceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("TrustedCCU");
            if (timeoutSeconds.HasValue)
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds.Value);
            }

            client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            if (authentication != null)
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers
                    .AuthenticationHeaderValue("Basic", authentication);
            }

            //return the finalized http client
            return client;
        }

        /// <summary>
        /// Messages added while logging is off are dropped, not buffered, so switching IncludeLog
        /// on later does not recover them.
        /// </summary>
        private void AddLog(string message)
        {
            if (!IncludeLog) return;
            Log.Add(message);
        }

        #endregion

        #region Public

        /// <summary>
        /// The address is used unchanged for the ping, the TCP probes and both URLs, so it must be
        /// a bare host name or IP without scheme or port.
        /// </summary>
        public ICcuHost OfAddress(string address)
        {
            Address = address;
            return this;
        }

        public ICcuHost WithCcuCredentials(string username, string password)
        {
            CcuUsername = username;
            CcuPassword = password;
            return this;
        }

        public ICcuHost WithXmlApiAuthorization(string authorization)
        {
            XmlApiAuthorization = authorization;
            return this;
        }

        /// <summary>
        /// Ping.Send is synchronous and blocks the calling thread for up to PingTimeoutMs; the
        /// await of a completed task only lets the method be async. The reply status is sorted into
        /// the ConnectivityFailure groups below, and only Success returns true.
        /// </summary>
        public async Task<bool> ReachableCheckAsync()
        {
            //make sure the class is configured
            EnsureConfigured();

            try
            {
                var pingSender = new Ping();
                var reply = pingSender.Send(Address, PingTimeoutMs, _pingBuffer);

                await Task.CompletedTask;

                // A null reply is treated as IcmpError, so it falls into the InternalFailure
                // group.
                switch (reply?.Status ?? IPStatus.IcmpError)
                {
                    case IPStatus.NoResources:
                    case IPStatus.BadOption:
                    case IPStatus.HardwareError:
                    case IPStatus.PacketTooBig:
                    case IPStatus.ParameterProblem:
                    case IPStatus.SourceQuench:
                    case IPStatus.BadHeader:
                    case IPStatus.UnrecognizedNextHeader:
                    case IPStatus.IcmpError:
                        AddLog("Ping to " + Address + " failed: " + (reply?.Status ?? IPStatus.IcmpError));
                        ConnectivityFailure = ConnectivityFailureEnum.InternalFailure;
                        return false;

                    // Routing and destination errors mean the network path to the host is missing,
                    // so they map to NetworkNotReachable.
                    case IPStatus.Unknown:
                    case IPStatus.DestinationNetworkUnreachable:
                    case IPStatus.DestinationHostUnreachable:
                    case IPStatus.DestinationProhibited:
                    case IPStatus.BadRoute:
                    case IPStatus.BadDestination:
                    case IPStatus.DestinationUnreachable:
                    case IPStatus.DestinationScopeMismatch:
                        AddLog("Ping to " + Address + " failed: " + (reply?.Status ?? IPStatus.IcmpError));
                        ConnectivityFailure = ConnectivityFailureEnum.NetworkNotReachable;
                        return false;

                    // A reachable host that rejects the packet is reported as HostNotReachable
                    // rather than as a network failure.
                    case IPStatus.DestinationPortUnreachable:
                        AddLog("Ping to " + Address + " failed: " + (reply?.Status ?? IPStatus.IcmpError));
                        ConnectivityFailure = ConnectivityFailureEnum.HostNotReachable;
                        return false;

                    // Statuses about time or hop limits running out all map to HostTimeout.
                    case IPStatus.TimedOut:
                    case IPStatus.TtlExpired:
                    case IPStatus.TtlReassemblyTimeExceeded:
                    case IPStatus.TimeExceeded:
                        AddLog("Ping to " + Address + " failed: " + (reply?.Status ?? IPStatus.IcmpError));
                        ConnectivityFailure = ConnectivityFailureEnum.HostTimeout;
                        return false;

                    case IPStatus.Success:
                        IsReachable = true;
                        ConnectivityFailure = ConnectivityFailureEnum.Connected;
                        AddLog("Ping to " + Address + " successfully finished");
                        return true;

                    // Any status not listed above is treated as an internal failure, not as
                    // success.
                    default:
                        AddLog("Ping to " + Address + " failed: " + (reply?.Status ?? IPStatus.IcmpError));
                        ConnectivityFailure = ConnectivityFailureEnum.InternalFailure;
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a host name that cannot be resolved, end here; they are
                // logged as errors whether or not IncludeLog is set.
                AddLog("Ping to " + Address + " failed: " + ex.Message);
                Logger.LogError(ex, "Ping CCU host failed with an exception");
                ConnectivityFailure = ConnectivityFailureEnum.InternalFailure;
                return false;
            }
        }

        /// <summary>
        /// Starts a probe for every entry in HostInterfaces at once and collects results as they
        /// finish. It stops collecting as soon as any mandatory port is found unreachable, then
        /// rebuilds HostInterfaces and PortFailures from what it collected.
        /// </summary>
        public async Task<bool> PortCheckAsync()
        {
            //make sure the class is configured
            EnsureConfigured();

            //prepare task list
            var updatedHostInterfaces = new List<(HostInterfaceEnum port, bool mandatory, string displayName,
                bool reachable)>();

            // ToList starts all probes immediately, so they run concurrently instead of one after
            // another.
            var runningTasks = HostInterfaces.Select(hi => SinglePortCheckAsync((int)hi.Key)).ToList();

            //wait till all tasks are successfully finished or any of them failed
            var failed = false;
            // Once failed is set, the loop ends and the remaining probes are not awaited; each
            // still closes its own socket when it finishes.
            while (!failed && runningTasks.Any())
            {
                // WhenAny resumes after the first completion; the filter below then picks up every
                // task already finished, which may be several.
                await Task.WhenAny(runningTasks);
                var finishedTasks = runningTasks.Where(rt =>
                    rt.Status == TaskStatus.RanToCompletion || rt.Status == TaskStatus.Canceled ||
                    rt.Status == TaskStatus.Faulted).ToList();
                var finishedTaskIds = finishedTasks.Select(ft => ft.Id).ToList();
                foreach (var finishedTask in finishedTasks)
                {
                    //get the already finished task
                    var (hostInterface, isReachable) = await finishedTask;

                    //update the port state
                    var singleHostInterface = HostInterfaces.Single(hi => hi.Key.Equals(hostInterface));
                    // The tuple is a value copy, so setting reachable changes only the copy that
                    // goes into updatedHostInterfaces; HostInterfaces stays unchanged until it is
                    // rebuilt.
                    var hostInterfaceInfo = singleHostInterface.Value;
                    hostInterfaceInfo.reachable = isReachable;
                    updatedHostInterfaces.Add(hostInterfaceInfo);
                    // Latches to true on the first unreachable mandatory port; optional ports
                    // never set it.
                    failed = failed || (hostInterfaceInfo.mandatory && !isReachable);
                }

                // Finished tasks are removed by Task.Id so the next WhenAny waits only on probes
                // still running.
                runningTasks = runningTasks.Where(rt => !finishedTaskIds.Contains(rt.Id)).ToList();
            }

            // Only collected entries survive. After an early stop, ports whose probes were not
            // gathered are missing from the new dictionary, so a later call on the same instance
            // probes fewer ports.
            HostInterfaces = updatedHostInterfaces.ToDictionary(d => d.port, d => d);
            // Success means no mandatory entry is marked unreachable; unreachable optional ports
            // do not count.
            if (!HostInterfaces.Any(hi => hi.Value is { mandatory: true, reachable: false }))
            {
                PortFailures = new List<string>();
                MandatoryPortsAvailable = true;
                AddLog("All port checks to " + Address + " successfully finished");
                return true;
            }

            // Port names come from the enum and numbers from its value, e.g. BidCosRf gives
            // "[BidCosRf:2001]: Port is unavailable".
            PortFailures = HostInterfaces.Where(hi => hi.Value is { mandatory: true, reachable: false })
                .Select(i => $"[{i.Value.port.ToString()}:{(int)i.Value.port}]: Port is unavailable").ToList();
            PortFailures.ForEach(p => AddLog("A port check for address '" + Address + "' failed: " + p));
            MandatoryPortsAvailable = false;
            return false;
        }

        /// <summary>
        /// Sends a GET to the XmlApi version page on port 80 with a 3-second timeout. Any 2xx
        /// status counts as accessible, and the body is not read. A timeout surfaces as an
        /// exception and is handled by the catch block.
        /// </summary>
        public async Task<bool> XmlApiCheck()
        {
            //make sure the class is configured
            EnsureConfigured();

            //prepare the http client
            var client = CreateHostClient(HomematicBaseUrl, 3);

            //make a regular request
            try
            {
                var response = await client.GetAsync(VersionUrl);
                if (response.IsSuccessStatusCode == false)
                {
                    IsAccessable = false;
                    // 401 and 403 get their own access-denied texts; any other status is reported
                    // with its number and name, e.g. "[404/NotFound]".
                    AccessFailures = response.StatusCode switch
                    {
                        HttpStatusCode.Unauthorized => new[]
                            { $"[{VersionUrl}]: XmlApi is not accessible. Access denied [UNAUTHORIZED]" }.ToList(),
                        HttpStatusCode.Forbidden => new[]
                            { $"[{VersionUrl}]: XmlApi is not accessible. Access denied [FORBIDDEN]" }.ToList(),
                        _ => new[]
                            { $"[{VersionUrl}]: XmlApi is not accessible. Request failed [{(int)response.StatusCode}/{response.StatusCode.ToString()}]" }.ToList()
                    };
                    AddLog("An access test failed: " + AccessFailures.First());
                    return false;
                }

                //the connection is successful
                IsAccessable = true;
                AccessFailures = new List<string>();
                AddLog("XmlApi check to " + Address + " successfully finished");
                return true;
            }
            catch (Exception ex)
            {
                IsAccessable = false;
                AccessFailures = new string[]
                    { $"[{VersionUrl}]: XmlApi is not accessible. Request failed [{ex.Message}]" }.ToList();
                AddLog("An access test failed: " + AccessFailures.First());
                return false;
            }
        }

        /// <summary>
        /// Posts the Test Rega script to TclRega on port 8181 with a 30-second timeout. Access
        /// counts as successful only when the request succeeds, the body can be read and is
        /// non-empty, and the JSON up to the first "}" carries Result "OK". Each failed step sets
        /// IsAccessable false and its own single AccessFailures message.
        /// </summary>
        public async Task<bool> TclRegaCheck()
        {
            //make sure the class is configured
            EnsureConfigured();

            //prepare the rega script and http client
            var content = ServiceProvider.GetRequiredService<IRegaScripts>().GetRegaScriptContent(RegaScriptType.Test);
            var client = CreateHostClient(HomematicTclRegaUrl, 30);

            //make a regular request
            HttpResponseMessage response;
            try
            {
                response = await client.PostAsync(TclRegaUrl, content);
                if (response.IsSuccessStatusCode == false)
                {
                    IsAccessable = false;
                    AccessFailures = response.StatusCode switch
                    {
                        HttpStatusCode.Unauthorized => new[]
                            { $"[{TclRegaUrl}]: TclRega is not accessible. Access denied [UNAUTHORIZED]" }.ToList(),
                        HttpStatusCode.Forbidden => new[]
                            { $"[{TclRegaUrl}]: TclRega is not accessible. Access denied [FORBIDDEN]" }.ToList(),
                        _ => new[]
                            { $"[{TclRegaUrl}]: TclRega is not accessible. Request failed [{(int)response.StatusCode}/{response.StatusCode.ToString()}]" }.ToList()
                    };
                    AddLog("TclRega test failed: " + AccessFailures.First());
                    return false;
                }
            }
            catch (Exception ex)
            {
                IsAccessable = false;
                AccessFailures = new[]
                    { $"[{TclRegaUrl}]: TclRega is not accessible. Request failed ==> [{ex.Message}]" }.ToList();
                AddLog("TclRega test failed: " + AccessFailures.First());
                return false;
            }

            //get the response
            string contentString;
            try
            {
                contentString = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                IsAccessable = false;
                AccessFailures = new[]
                    { $"[{TclRegaUrl}]: TclRega is accessible but response could not be read: {ex.Message}" }.ToList();
                AddLog("TclRega test failed: " + AccessFailures.First());
                return false;
            }

            // A successful status with an empty body is treated as a failure, because there is no
            // result to check.
            if (string.IsNullOrEmpty(contentString))
            {
                IsAccessable = false;
                AccessFailures = new[]
                    { $"[{TclRegaUrl}]: TclRega is accessible but didn't returned a result" }.ToList();
                AddLog("TclRega test failed: " + AccessFailures.First());
                return false;
            }

            // Cut off anything following the first closing brace
            try
            {
                // Keeps only the text up to and including the first "}", e.g. '{"Result":"OK"}'
                // followed by other output becomes '{"Result":"OK"}'. JsonConvert would otherwise
                // reject the trailing content; a nested object would be cut too early.
                var delimiterIndex = contentString.IndexOf("}", StringComparison.Ordinal);
                var jsonPortion = (delimiterIndex != -1) ? contentString.Substring(0, delimiterIndex + 1) : contentString;

                var result = JsonConvert.DeserializeObject<TclRegaTestResult>(jsonPortion);
                // Any other value, including "ok" in lower case, or a missing Result property
                // counts as an unexpected result.
                if (result == null || string.IsNullOrEmpty(result.Result) || !result.Result.Equals("OK"))
                {
                    IsAccessable = false;
                    AccessFailures = new[]
                        { $"[{TclRegaUrl}]: TclRega is accessible but didn't returned the expected result" }.ToList();
                    AddLog("TclRega test failed: " + AccessFailures.First());
                    return false;
                }

                //the connection is successful
                AccessFailures = new List<string>();
                IsAccessable = true;
                AddLog("TclRega check to " + Address + " successfully finished");
                return true;
            }
            catch (Exception ex)
            {
                // Malformed JSON in the kept text makes DeserializeObject throw, which is reported
                // here as a conversion failure.
                IsAccessable = false;
                AccessFailures = new[]
                    { $"[{TclRegaUrl}]: TclRega is accessible but didn't returned the expected result. Convert failure ==> {ex.Message}" }.ToList();
                AddLog("TclRega test failed: " + AccessFailures.First());
                return false;
            }
        }

        /// <summary>
        /// Runs ping, port, XmlApi and TclRega checks in that order; each later stage runs only if
        /// the one before succeeded. A null includeLog keeps the current IncludeLog setting.
        /// Individual results stay available in the public properties afterwards.
        /// </summary>
        public async Task<bool> CompleteCheckAsync(bool? includeLog = null)
        {
            if (includeLog.HasValue)
            {
                IncludeLog = includeLog.Value;
            }

            var reachable = await ReachableCheckAsync();
            var success = false;
            // A failed ping writes the debug summary even when logging is off, in which case the
            // joined Log text is empty.
            if (!reachable)
            {
                Logger.LogDebug("[{Result}]CCU host check for '{Host}'{NewLine}{Log}", "FAILURE", Address,
                    Environment.NewLine, string.Join(Environment.NewLine, Log));
                return false;
            }

            var mandatoryPortsAvailable = await PortCheckAsync();
            if (mandatoryPortsAvailable)
            {
                var accessible = await XmlApiCheck();
                if (accessible)
                {
                    // TclRega is checked only after XmlApi passed, and its outcome overwrites the
                    // shared IsAccessable and AccessFailures.
                    accessible = await TclRegaCheck();
                }

                success = accessible;
            }

            // With logging off, a completed run returns without writing the debug summary.
            if (!IncludeLog) return success;

            var result = success ? "SUCCESS" : "FAILURE";
            Logger.LogDebug("[{Result}]CCU host check for '{Host}'{NewLine}{Log}", result, Address,
                Environment.NewLine, string.Join(Environment.NewLine, Log));
            return success;
        }

        /// <summary>
        /// Turns on message collection for later checks; it does not clear messages already in Log.
        /// </summary>
        public ICcuHost WithLog()
        {
            IncludeLog = true;
            return this;
        }

        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// The service provider goes to the base class, which supplies the ServiceProvider and
        /// Logger used by the checks.
        /// </summary>
        public CcuHost(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        #endregion
    }
}
