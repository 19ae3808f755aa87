/*
 * Runs configured named processes either on the local machine or on a remote host over SSH, and
 * creates RSA key pairs for public-key login. CreateProcess loads the "SecureShell" configuration
 * section, finds the named process entry and returns a descriptor; ExecuteProcessAsync later
 * dispatches on that entry's execution type. The SSH path resolves the host, mapping "Default" to
 * the configured default host, validates its credentials and key file, connects, streams stdout
 * and stderr line by line into collections while logging them, and builds an ExecuteProcessResult
 * from the exit status. Validated hosts and key files are cached in dictionaries for the manager's
 * lifetime, and the key directory is resolved relative to the assembly's folder.
 */
using DALDANEX.SecureShell.Classes;
using DALDANEX.SecureShell.Configuration;
using DALDANEX.SecureShell.Enumerations;
using DALDANEX.SecureShell.Interfaces;
using DALDANEX.SecureShell.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

[assembly: CLSCompliant(true)]
namespace DALDANEX.SecureShell
{
    /// <summary>
    /// Holds state that persists across calls: the loaded configuration, the resolved key
    /// directory, and caches of validated hosts per process and key files per key name; none of
    /// them is cleared after being filled.
    /// </summary>
    internal class SecureShellManager : ISecureShellManager
    {
        private IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// The logger and the local command runner are resolved from the provider on first access,
        /// not in the constructor.
        /// </summary>
        private Lazy<ILogger> LoggerInitializer { get; }
        private Lazy<IExecuteCommandProcess> ExecuteCommandProcessInitializer { get; }
        private ILogger Logger => LoggerInitializer.Value;
        private IExecuteCommandProcess ExecuteCommandProcess => ExecuteCommandProcessInitializer.Value;

        private IConfiguration Configuration { get; }
        private bool ValidConfiguration { get; set; }
        private SecureShellConfiguration SecureShellConfiguration { get; set; }
        private string EvaluatedKeyDirectory { get; set; }
        /// <summary>
        /// Resolves the configured KeyPath against the directory of the executing assembly, e.g. an
        /// assembly in /app with KeyPath "keys" gives /app/keys; an absolute KeyPath replaces the
        /// base because Path.Combine drops earlier parts when a later one is rooted. Needs
        /// SecureShellConfiguration to be loaded first, and throws when KeyPath is empty or the
        /// resulting directory does not exist.
        /// </summary>
        private string KeyDirectory
        {
            get
            {
                if (!string.IsNullOrEmpty(EvaluatedKeyDirectory))
                {
                    return EvaluatedKeyDirectory;
                }

                var startPath = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "").FullName;
                var configuredKeyPath = SecureShellConfiguration.KeyPath;
                if (string.IsNullOrEmpty(configuredKeyPath))
                {
                    throw new InvalidOperationException("Invalid configuration found. No keypath configured");
                }

                EvaluatedKeyDirectory = Path.Combine(startPath, configuredKeyPath);
                if (!Directory.Exists(EvaluatedKeyDirectory))
                {
                    throw new InvalidOperationException($"The configured key path '{configuredKeyPath}' does not exists at '{startPath}'");
                }

                return EvaluatedKeyDirectory;
            }
        }
        /// <summary>
        /// Host entry per process name, added by ValidateHost once the host passes every check;
        /// GetHost returns it directly on later calls for the same process.
        /// </summary>
        private Dictionary<string, SecureShellHostDescriptor> ValidatedHosts { get; } = new();
        /// <summary>
        /// Key file path per key name, added by ValidateHostKey once the .key file is found on
        /// disk.
        /// </summary>
        private Dictionary<string, string> ValidatedHostKeys { get; } = new();

        /// <summary>
        /// Only IConfiguration is resolved here; GetRequiredService throws when it is not
        /// registered.
        /// </summary>
        public SecureShellManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            Configuration = ServiceProvider.GetRequiredService<IConfiguration>();
            LoggerInitializer = new Lazy<ILogger>(() => ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()));
            ExecuteCommandProcessInitializer = new Lazy<IExecuteCommandProcess>(() => ServiceProvider.GetRequiredService<IExecuteCommandProcess>());
        }

        /// <summary>
        /// Guard used by CreateProcess and CreateKeyPair; it must run before any member that reads
        /// SecureShellConfiguration. ValidConfiguration is set only after EnsureConfigured returns,
        /// so a failed load is attempted again on the next call.
        /// </summary>
        private void EnsureValidConfiguration()
        {
            if (ValidConfiguration)
            {
                return;
            }
            EnsureConfigured();

            ValidConfiguration = true;
        }

        /// <summary>
        /// Binds the "SecureShell" section to SecureShellConfiguration with the configuration
        /// binder's Get, which yields null for a section without values; that null is turned into
        /// an exception. Once bound, the early return keeps the first loaded configuration.
        /// </summary>
        private void EnsureConfigured()
        {
            if (SecureShellConfiguration != null)
            {
                return;
            }
            var configSecureShell = Configuration.GetSection("SecureShell");
            if (configSecureShell == null)
            {
                throw new InvalidOperationException("Missing configuration section 'SecureShell'");
            }
            SecureShellConfiguration = configSecureShell.Get<SecureShellConfiguration>();
            if (SecureShellConfiguration == null)
            {
                throw new InvalidOperationException("Unable to parse configuration section 'SecureShell' to configuration class");
            }
        }

        /// <summary>
        /// Matches the process name case-insensitively. SingleOrDefault throws when more than one
        /// entry matches, e.g. entries named "Backup" and "backup".
        /// </summary>
        private SecureShellExecuteProcessDescriptor GetProcess(string process)
        {
            var executeProcess = SecureShellConfiguration.ExecuteProcessOptions.SingleOrDefault(p => p.Process.Equals(process, StringComparison.OrdinalIgnoreCase));
            if (executeProcess == null)
            {
                throw new InvalidOperationException($"Unable to find process description of process '{process}'");
            }

            return executeProcess;
        }

        /// <summary>
        /// Builds the connection info, which also resolves and validates the host, connects, and
        /// returns an open client that the caller has to disconnect and dispose. Any failure,
        /// including host or key validation errors from CreateConnectionInfo, is logged here with
        /// the descriptor serialized to JSON. It is then replaced by an InvalidOperationException
        /// with a generic message.
        /// </summary>
        private SshClient ConnectShell(SecureShellExecuteProcessDescriptor descriptor)
        {
            try
            {
                Logger.LogDebug("Connect secure shell to host '{Host}' for process '{Process}' with command '{Command}'", descriptor.Host, descriptor.Process, descriptor.Command);
                var connectionInfo = CreateConnectionInfo(descriptor);
                var shellClient = new SshClient(connectionInfo);

                // CreateConnectionInfo passes exactly one authentication method, so First() names
                // the one in use.
                Logger.LogDebug("Connect secure shell to host '{Host}:{Port}' as user '{Username}' with authentication method '{AuthMethod}' for process '{Process}'",
                                connectionInfo.Host,
                                connectionInfo.Port,
                                connectionInfo.Username,
                                connectionInfo.AuthenticationMethods.First().Name,
                                descriptor.Process
                );
                shellClient.Connect();
                // Covers a Connect call that returns while the client does not report a
                // connection.
                if (!shellClient.IsConnected)
                {
                    Logger.LogError("Secure shell could not be connected");
                    throw new InvalidOperationException($"Could not connect to host '{descriptor.Host}' for process '{descriptor.Process}'");
                }
                Logger.LogDebug("Successfully connected to secure shell");

                return shellClient;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Cannot connect to OpenVpn SecureShell. Descriptor: {Descriptor}", JsonConvert.SerializeObject(descriptor));
                throw new InvalidOperationException("Cannot connect to SecureShell");
            }
        }

        /// <summary>
        /// Hosts are cached by process name, so two processes on the same host are validated
        /// separately. Keys are cached by key name, so hosts sharing a key check the file only
        /// once.
        /// </summary>
        private bool GetValidatedProcessHost(SecureShellExecuteProcessDescriptor descriptor, out SecureShellHostDescriptor host) => ValidatedHosts.TryGetValue(descriptor.Process, out host);
        private bool GetValidatedHostKey(SecureShellHostDescriptor host, out string keyFilename) => ValidatedHostKeys.TryGetValue(host.KeyName, out keyFilename);

        /// <summary>
        /// Expects the file &lt;KeyDirectory&gt;/&lt;KeyName&gt;.key, e.g. KeyName "deploy" with
        /// key directory /app/keys gives /app/keys/deploy.key, the same name CreateKeyPair writes.
        /// Reading KeyDirectory here throws if KeyPath is empty or the directory is missing.
        /// </summary>
        private void ValidateHostKey(SecureShellHostDescriptor host)
        {
            if (GetValidatedHostKey(host, out _))
            {
                return;
            }

            var hostKeyName = host.KeyName;
            var hostKeyFilename = Path.Combine(KeyDirectory, hostKeyName + ".key");
            if (!File.Exists(hostKeyFilename))
            {
                throw new InvalidOperationException($"The configured keyfile for key with name '{hostKeyName}' does not exists at '{KeyDirectory}'");
            }

            ValidatedHostKeys.Add(hostKeyName, hostKeyFilename);
        }

        /// <summary>
        /// Checks that the fields each auth method needs are present: a username for every method
        /// except None, a password for UsernamePassword, and a key name plus an existing key file
        /// for PublicKey. The host is cached under the process name only after all checks pass, and
        /// TryAdd leaves an existing entry untouched.
        /// </summary>
        private void ValidateHost(SecureShellExecuteProcessDescriptor descriptor, SecureShellHostDescriptor host)
        {
            if (GetValidatedProcessHost(descriptor, out var _))
            {
                return;
            }

            if (string.IsNullOrEmpty(host.Username) && host.AuthMethod != SecureShellAuthMethod.None)
            {
                throw new InvalidOperationException($"Invalid host definition '{host.Id}' of process '{descriptor.Process}' found: No username configured");
            }

            if (string.IsNullOrEmpty(host.Password) && host.AuthMethod == SecureShellAuthMethod.UsernamePassword)
            {
                throw new InvalidOperationException($"Invalid host definition '{host.Id}' of process '{descriptor.Process}' found: No password configured for auth method username with password");
            }

            if (string.IsNullOrEmpty(host.KeyName) && host.AuthMethod == SecureShellAuthMethod.PublicKey)
            {
                throw new InvalidOperationException($"Invalid host definition '{host.Id}' of process '{descriptor.Process}' found: No keyname configured for auth method public key");
            }

            if(host.AuthMethod== SecureShellAuthMethod.PublicKey)
            {
                ValidateHostKey(host);
            }

            ValidatedHosts.TryAdd(descriptor.Process, host);
        }

        /// <summary>
        /// Reads only the cache, so ValidateHostKey must already have run for this host;
        /// CreateConnectionInfo ensures that by calling GetHost before GetPrivateKeyFile.
        /// </summary>
        private string GetHostKeyFilename(SecureShellHostDescriptor host)
        {
            if (!GetValidatedHostKey(host, out var hostKeyFilename))
            {
                throw new InvalidOperationException($"Unable to get validated host key of host {host.Id}");
            }

            return hostKeyFilename;
        }

        /// <summary>
        /// Maps the process's Host value to a host entry. "Default" in any casing is replaced by
        /// DefaultHost, e.g. Host "default" with DefaultHost "srv1" looks up Id "srv1". Ids also
        /// match case-insensitively, and SingleOrDefault throws when two entries share an Id. A
        /// cached host skips both the lookup and the validation.
        /// </summary>
        private SecureShellHostDescriptor GetHost(SecureShellExecuteProcessDescriptor descriptor)
        {
            if (GetValidatedProcessHost(descriptor, out var validatedHostDescriptor))
            {
                return validatedHostDescriptor;
            }
            var configuredHostId = descriptor.Host;
            if (string.IsNullOrEmpty(configuredHostId))
            {
                throw new InvalidOperationException($"No configured host for process '{descriptor.Process}'");
            }
            if (configuredHostId.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                var configuredDefaultHost = SecureShellConfiguration.DefaultHost;
                if (string.IsNullOrEmpty(configuredDefaultHost))
                {
                    throw new InvalidOperationException("No configured default host configured");
                }
                configuredHostId = configuredDefaultHost;
            }

            var hostDescriptor = SecureShellConfiguration.Hosts.SingleOrDefault(h => h.Id.Equals(configuredHostId, StringComparison.OrdinalIgnoreCase));
            if (hostDescriptor == null)
            {
                throw new InvalidOperationException($"Cannot find host configuration for host id '{configuredHostId}' of process '{descriptor.Process}'");
            }
            ValidateHost(descriptor, hostDescriptor);

            return hostDescriptor;
        }

        /// <summary>
        /// PrivateKeyFile reads and parses the key when constructed, so an unreadable or malformed
        /// key file fails at this point.
        /// </summary>
        private PrivateKeyFile GetPrivateKeyFile(SecureShellHostDescriptor host) => new(GetHostKeyFilename(host));

        private ConnectionInfo CreateConnectionInfo(SecureShellExecuteProcessDescriptor descriptor)
        {
            var host = GetHost(descriptor);
            var hostname = host.Hostname;
            // A port of 0 means unset and maps to the standard SSH port, e.g. Port 0 gives 22
            // while Port 2222 stays 2222.
            var sshPort = host.Port == 0 ? 22 : host.Port;
            var username = host.Username;

            AuthenticationMethod authMethod;
            switch (host.AuthMethod)
            {
                // None passes ValidateHost without a username but is rejected here, so an SSH
                // process needs a host with a password or a key.
                case SecureShellAuthMethod.None:
                    throw new InvalidOperationException("The authentication method NONE is not allowed here");
                case SecureShellAuthMethod.UsernamePassword:
                    authMethod = new PasswordAuthenticationMethod(host.Username, host.Password);
                    break;
                case SecureShellAuthMethod.PublicKey:
                    var privateKeyFile = GetPrivateKeyFile(host);
                    authMethod = new PrivateKeyAuthenticationMethod(host.Username, privateKeyFile);
                    break;
                default:
                    throw new InvalidOperationException($"The authentication method '{host.AuthMethod}' is not implemented yet");
            }

            return new ConnectionInfo(hostname, sshPort, username, authMethod);
        }

        private Task<(string[], string[])> CaptureProcessOutput(StreamReader outputReader, StreamReader errorReader, CancellationToken cancellationToken) =>
            Task.Run<(string[], string[])>(async () =>
            {
                var outputBuffer = new List<string>();
                var errorBuffer = new List<string>();

                Logger.LogTrace("Capture output task started. Entering capture loop");
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Logger.LogTrace("Capture output task ==> Cancellation is requested");
                        if (outputReader.EndOfStream && errorReader.EndOfStream)
                        {
                            Logger.LogTrace("Both streams ended. Breaking capture loop");
                            break;
                        }
                        Logger.LogTrace("Stream ends are not reached");
                    }

                    while (!outputReader.EndOfStream || !errorReader.EndOfStream)
                    {
                        Logger.LogTrace("Processing output");
                        if (outputReader.EndOfStream && errorReader.EndOfStream)
                        {
                            Logger.LogTrace("Both streams ended. Small delay");
                            await Task.Delay(500).ConfigureAwait(false);
                            Logger.LogTrace("Breaking inner loop");
                            break;
                        }
                        if (!outputReader.EndOfStream)
                        {
                            Logger.LogTrace("Reading output data");
                            var output = await outputReader.ReadToEndAsync().ConfigureAwait(false);
                            outputBuffer.Add(output);
                            Logger.LogTrace("Output data read");
                        }
                        else if (!errorReader.EndOfStream)
                        {
                            Logger.LogTrace("Reading error data");
                            var error = await errorReader.ReadToEndAsync().ConfigureAwait(false);
                            errorBuffer.Add(error);
                            Logger.LogTrace("Error data read");
                        }
                    }

                    Logger.LogTrace("Small outer delay");
                    await Task.Delay(500).ConfigureAwait(false);
                }

                Logger.LogTrace("Capture output exited capture loop");
                var outputLines = string.Join("", outputBuffer).Split(Environment.NewLine);
                var errorLines = string.Join("", errorBuffer).Split(Environment.NewLine);

                Logger.LogTrace("Capture output returning capture data");
                return (outputLines, errorLines);
            }, cancellationToken);

        /// <summary>
        /// Reads one stream line by line until the command has completed and the stream is drained;
        /// testing both keeps reading output that is still buffered after the command ends. Each
        /// non-empty line is reported through progress, and constructing the CaptureOutputLine also
        /// appends it to outputCollection. The collection is therefore complete when this task
        /// finishes, while the logging callback may run later. Empty and null lines are dropped, so
        /// blank output lines do not appear in the result.
        /// </summary>
        private static async Task CaptureProcessOutputAsync(SshCommand processCommand,
                                                            IAsyncResult processAsyncResult,
                                                            StreamReader processOutputReader,
                                                            IProgress<CaptureOutputLine> progress,
                                                            ICollection<string> outputCollection,
                                                            CaptureOutputType outputType,
                                                            CancellationToken cancellationToken)
        {
            while (!processAsyncResult.IsCompleted || !processOutputReader.EndOfStream)
            {
                // On cancellation the remote command is cancelled first, then
                // ThrowIfCancellationRequested ends the loop with an OperationCanceledException.
                if (cancellationToken.IsCancellationRequested)
                {
                    processCommand.CancelAsync();
                }
                cancellationToken.ThrowIfCancellationRequested();
                var outputLine = await processOutputReader.ReadLineAsync(cancellationToken);
                if (!string.IsNullOrEmpty(outputLine))
                {
                    progress.Report(new(outputType, outputLine, outputCollection));
                }
                // Adds at least 10 ms per line read, so a stream of 1000 lines needs roughly 10
                // seconds or more to drain.
                await Task.Delay(10, cancellationToken);
            }
        }

        /// <summary>
        /// Callback of the Progress instance. Progress&lt;T&gt; posts it to the
        /// SynchronizationContext captured when it was created, or to the thread pool when there is
        /// none. Log lines can therefore appear after the capture tasks finish, and lines from the
        /// two streams can interleave in any order. Stdout lines are logged at Debug level, stderr
        /// lines at Error level, and any other type at Error level.
        /// </summary>
        private void ReportProgress(CaptureOutputLine output)
        {
            switch (output.OutputType)
            {
                case CaptureOutputType.StandardOutput:
                    Logger.LogDebug("STDOUT >>> {Output}", output.Output);
                    break;

                case CaptureOutputType.ErrorOutput:
                    Logger.LogError("ERROR  >>> {Output}", output.Output);
                    break;

                default:
                    Logger.LogError("UNKNOWN>>> {Output}", output.Output);
                    break;
            }
        }

        /// <summary>
        /// Escapes the characters that stay special inside a double-quoted string in a POSIX-style
        /// shell: backslash, double quote, dollar and backtick. Backslash is replaced first so the
        /// backslashes added by the later replacements are not doubled again, e.g. say "hi" $HOME
        /// becomes say \"hi\" \$HOME. The argument is formatted through string interpolation, so
        /// null becomes an empty string.
        /// </summary>
        private static string EscapeArgument(object argument) =>
            $"{argument}".Replace("\\", "\\\\")
                         .Replace("\"", "\\\"")
                         .Replace("$", "\\$")
                         .Replace("`", "\\`");

        /// <summary>
        /// Runs the command over SSH and waits until both output streams are drained. Any exception
        /// in the try block, including connection errors from ConnectShell, yields
        /// FromInvokeFailure with a fixed message. A command that completes with a non-zero exit
        /// status still returns FromExitCode with its output.
        /// </summary>
        private async Task<ExecuteProcessResult> ExecuteProcessSecureShellAsync(ExecuteProcessDescriptor baseProcessDescriptor,
                                                                               SecureShellExecuteProcessDescriptor descriptor,
                                                                               string processDescription,
                                                                               string correlationInformation,
                                                                               CancellationToken cancellationToken,
                                                                               params object[] arguments)
        {
            Logger.LogInformation("Going to execute process '{Process}'", processDescription);

            // Each argument is escaped, wrapped in double quotes and appended after a space, e.g.
            // command backup.sh with arguments "a b" and "x$y" gives: backup.sh "a b" "x\$y".
            var assembledCommand = arguments.Aggregate(descriptor.Command, (current, argument) => $@"{current} ""{EscapeArgument(argument)}""");

            try
            {
                var shell = ConnectShell(descriptor);
                var shellCommand = shell.CreateCommand(assembledCommand, Encoding.UTF8);
                // BeginExecute starts the command without blocking; its IAsyncResult is polled by
                // both capture loops and consumed by EndExecute.
                var asyncExecuteResult = shellCommand.BeginExecute();
                Logger.LogDebug("Secure shell started execute for process '{Process}'", processDescription);

                Logger.LogDebug("Setup output streams for process '{Process}'", processDescription);
                var progress = new Progress<CaptureOutputLine>(ReportProgress);
                var outputReader = new StreamReader(shellCommand.OutputStream);
                var outputCollection = new List<string>();
                var errorReader = new StreamReader(shellCommand.ExtendedOutputStream);
                var errorCollection = new List<string>();

                Logger.LogDebug("Starting monitoring of output streams for process '{Process}'", processDescription);
                // Each capture task fills its own list, so stdout and stderr lines are never
                // mixed; only the progress instance is shared.
                var errorReadingTask = CaptureProcessOutputAsync(shellCommand, asyncExecuteResult, errorReader, progress, errorCollection, CaptureOutputType.ErrorOutput, cancellationToken);
                Logger.LogDebug("Started monitoring of error output stream for process '{Process}'", processDescription);
                var outputReadingTask = CaptureProcessOutputAsync(shellCommand, asyncExecuteResult, outputReader, progress, outputCollection, CaptureOutputType.StandardOutput, cancellationToken);
                Logger.LogDebug("Started monitoring of standard output stream for process '{Process}'", processDescription);

                Logger.LogDebug("Waiting for process termination of process '{Process}'", processDescription);
                // If either task throws, cancellation included, WhenAll rethrows and the catch
                // below returns an invoke failure.
                await Task.WhenAll(errorReadingTask, outputReadingTask);

                Logger.LogDebug("Ending process execution of process '{Process}'", processDescription);
                // Both capture loops end only after the IAsyncResult reports completion, so
                // EndExecute returns without further waiting.
                shellCommand.EndExecute(asyncExecuteResult);
                Logger.LogDebug("Process termination of process '{Process}' successfully processed", processDescription);
                Logger.LogDebug("Stopping output monitoring for process '{Process}'", processDescription);
                
                // Lines are joined with the local Environment.NewLine, e.g. lines "a" and "b" give
                // "a\r\nb" when running on Windows.
                var commandResult = string.Join(Environment.NewLine, outputCollection);
                var commandError = string.Join(Environment.NewLine, errorCollection);
                var exitCode = shellCommand.ExitStatus;

                Logger.LogDebug("Cleaning up ressources for process '{Process}'", processDescription);
                // The exit status and the joined text were read above, before the command and
                // client are disposed.
                shellCommand.Dispose();
                shell.Disconnect();
                shell.Dispose();

                outputReader.Dispose();
                errorReader.Dispose();
                Logger.LogDebug("Successfully cleaned up ressources for process '{Process}'", processDescription);
                if (exitCode == 0)
                {
                    Logger.LogDebug("Successfully finished with exitcode '{ExitCode}' / Result: '{Result}' / Error: '{Error}'", exitCode, commandResult, commandError);
                }
                else
                {
                    Logger.LogError("Executed remote command '{Command}' failed with exit code {ExitCode} for process {Process} at host '{Host}'{NewLine1}Result: '{Result}'{NewLine2}Error: '{Error}'",
                                    descriptor.Command,
                                    exitCode,
                                    descriptor.Process,
                                    descriptor.Host,
                                    Environment.NewLine,
                                    commandResult,
                                    Environment.NewLine,
                                    commandError);
                }
                // The result carries the exit code, the joined stdout as result, the joined stderr
                // as failure text with the correlation information, and both line lists;
                // WithFailure is applied even when the exit code is 0.
                return ExecuteProcessResult.FromExitCode(baseProcessDescriptor, exitCode)
                                           .WithResult(commandResult)
                                           .WithFailure(commandError, correlationInformation)
                                           .WithOutput(outputCollection)
                                           .WithError(errorCollection);

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to execute remote command '{Command}' for process '{Process}' at host '{Host}'. An exception occured",
                                descriptor.Command,
                                descriptor.Process,
                                descriptor.Host
                );

                return ExecuteProcessResult.FromInvokeFailure(baseProcessDescriptor, "Execute command process failed with an exception", correlationInformation);
            }
        }

        /// <summary>
        /// Delegates to IExecuteCommandProcess with the configured command and passes the arguments
        /// unchanged, without EscapeArgument. Success is reported as exit code 0 with the output.
        /// Failure reports the runner's exit code, joins output and errors with a newline, and
        /// attaches the runner's failure message.
        /// </summary>
        private async Task<ExecuteProcessResult> ExecuteProcessLocalAsync(ExecuteProcessDescriptor baseProcessDescriptor,
                                                                          SecureShellExecuteProcessDescriptor descriptor,
                                                                          string processDescription,
                                                                          string correlationInformation,
                                                                          params object[] arguments)
        {
            var command = descriptor.Command;
            var process = ExecuteCommandProcess.ForCommand(command)
                                               .WithProcessDescription(processDescription)
                                               .WithArguments(arguments);
            if ((await process.ExecuteAsync()))
            {
                return ExecuteProcessResult.FromExitCode(baseProcessDescriptor, 0)
                                           .WithOutput(process.GetOutput());
            }
            else
            {
                return ExecuteProcessResult.FromExitCode(baseProcessDescriptor, process.ExitCode)
                                           .WithOutput(process.GetOutput() + Environment.NewLine + process.GetErrors())
                                           .WithFailure(process.FailureMessage, correlationInformation);
            }
        }

        /// <summary>
        /// Resolves a descriptor from the provider and fills it from configuration. Errors such as
        /// a missing section or an unknown process name are not thrown. They are stored in
        /// InitException with Process already set and Descriptor left unset, so the caller gets a
        /// descriptor either way.
        /// </summary>
        public ExecuteProcessDescriptor CreateProcess(string process)
        {
            var executeProcessDescriptor = ServiceProvider.GetRequiredService<ExecuteProcessDescriptor>();
            try
            {
                executeProcessDescriptor.Process = process;

                EnsureValidConfiguration();
                executeProcessDescriptor.Descriptor = GetProcess(process);

                return executeProcessDescriptor;
            }
            catch (Exception ex)
            {
                executeProcessDescriptor.InitException = ex;

                return executeProcessDescriptor;
            }
        }

        /// <summary>
        /// Dispatches on the configured execution type; the SSH branch runs with
        /// CancellationToken.None, so it cannot be cancelled from here. Any exception, including
        /// the one raised when Descriptor is null after a failed CreateProcess, is logged and
        /// returned as FromInvokeFailure carrying the exception message.
        /// </summary>
        public async Task<ExecuteProcessResult> ExecuteProcessAsync(ExecuteProcessDescriptor executeProcessDescriptor)
        {
            try
            {
                var descriptor = executeProcessDescriptor.Descriptor;
                var processDescription = executeProcessDescriptor.ProcessDescription;
                var correlationInformation = executeProcessDescriptor.CorrelationInformation;
                var arguments = executeProcessDescriptor.GetArguments();


                return descriptor.ExecuteProcess switch
                {
                    SecureShellExecuteProcessType.Local => await ExecuteProcessLocalAsync(executeProcessDescriptor, descriptor, processDescription, correlationInformation, arguments),
                    SecureShellExecuteProcessType.SecureShell => await ExecuteProcessSecureShellAsync(executeProcessDescriptor, descriptor, processDescription, correlationInformation, CancellationToken.None, arguments),
                    _ => throw new InvalidOperationException($"The process execution type of '{descriptor.ExecuteProcess}' is not implemented yet"),
                };

            }
            catch (Exception e)
            {
                Logger.LogError(e, "ExecuteProcessAsync for process '{Process}' failed with an exception", executeProcessDescriptor.Process);
                return ExecuteProcessResult.FromInvokeFailure(executeProcessDescriptor, e.Message, executeProcessDescriptor.CorrelationInformation);
            }
        }

        /// <summary>
        /// Generates a 2048-bit RSA key pair and writes both halves as PKCS#1 PEM to
        /// &lt;KeyDirectory&gt;/&lt;keyName&gt;.key and .pub, the names ValidateHostKey looks for.
        /// File.WriteAllBytes overwrites existing files with those names. The key directory must
        /// already exist, because KeyDirectory throws otherwise.
        /// </summary>
        public void CreateKeyPair(string keyName)
        {
            EnsureValidConfiguration();
            var securityProvider = RSA.Create(2048);
            var privateKey = securityProvider.ExportRSAPrivateKeyPem();
            var publicKey = securityProvider.ExportRSAPublicKeyPem();

            var privateKeyFilename = Path.Combine(KeyDirectory, keyName + ".key");
            var publicKeyFilename = Path.Combine(KeyDirectory, keyName + ".pub");

            File.WriteAllBytes(privateKeyFilename, Encoding.UTF8.GetBytes(privateKey));
            File.WriteAllBytes(publicKeyFilename, Encoding.UTF8.GetBytes(publicKey));
            Console.WriteLine($"Public/Private key pair written to '{KeyDirectory}'");
        }

        /// <summary>
        /// Constructing an instance appends the line to the given collection as a side effect,
        /// which is how CaptureProcessOutputAsync fills the output and error lists.
        /// </summary>
        private class CaptureOutputLine
        {
            public CaptureOutputLine(CaptureOutputType outputType, string output, ICollection<string> outputCollection)
            {
                Output = output;
                OutputType = outputType;
                outputCollection.Add(output);
            }

            public string Output { get; private set; }
            public CaptureOutputType OutputType { get; private set; }
        }
        /// <summary>
        /// Marks which stream a line came from and selects its log level in ReportProgress.
        /// </summary>
        private enum CaptureOutputType
        {
            StandardOutput,
            ErrorOutput
        }
    }
}
