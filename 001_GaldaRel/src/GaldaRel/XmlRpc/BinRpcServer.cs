using System.IO;
using System.Net;
using System.Net.Sockets;
using GaldaRel.Network;

namespace GaldaRel.XmlRpc;

/// <summary>
/// The BIN-RPC server receiving the BIN-RPC calls of the CCUs: it accepts TCP connections on the listen address
/// and port, reads the requests of each connection, lets the request handler answer them and writes the responses.
/// </summary>
public class BinRpcServer
{
    private BinRpcDefaultRequestHandler RequestHandler { get; }

    private IPEndPoint ListenEndPoint { get; }

    private TcpListener Listener { get; set; }

    public BinRpcServer(BinRpcDefaultRequestHandler requestHandler, HConnectIpAddress listenAddress)
    {
        RequestHandler = requestHandler ?? throw new ArgumentNullException(nameof(requestHandler));
        ArgumentNullException.ThrowIfNull(listenAddress);
        ListenEndPoint = new IPEndPoint(listenAddress.ListenIpAddress ?? listenAddress.IpAddress ?? IPAddress.Any, listenAddress.Port);
    }

    /// <summary>
    /// Starts listening and accepting connections in the background.
    /// </summary>
    public void Start()
    {
        Listener = new TcpListener(ListenEndPoint);
        Listener.Start();
        _ = Task.Run(AcceptConnectionsAsync);
    }

    /// <summary>
    /// Stops listening: the port is released.
    /// </summary>
    public void Stop() => Listener?.Stop();

    private async Task AcceptConnectionsAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await Listener.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            catch (SocketException)
            {
                continue;
            }

            _ = Task.Run(() => HandleConnectionAsync(client));
        }
    }

    private async Task HandleConnectionAsync(TcpClient client)
    {
        using (client)
        {
            var remoteAddress = (client.Client.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? string.Empty;
            var stream = client.GetStream();
            var converter = new BinRpcMessageConverter();

            var connectionOpen = true;
            while (connectionOpen)
            {
                BinRpcResponse response;
                try
                {
                    var requestBuilder = new BinRpcMessageBuilder(remoteAddress);
                    converter.Convert(new BinRpcBinaryMessageReader(stream), requestBuilder);
                    response = requestBuilder.Result is BinRpcRequest request
                        ? await RequestHandler.ProcessRequestAsync(request)
                        : BinRpcResponse.Fault(-1, "Request expected");
                }
                catch (Exception e) when (e is EndOfStreamException or IOException or ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidDataException e)
                {
                    // the rest of the stream cannot be read anymore: answer the fault and close the connection
                    response = BinRpcResponse.Fault(-1, e.Message);
                    connectionOpen = false;
                }
                catch (Exception e)
                {
                    response = BinRpcResponse.Fault(-1, e.Message);
                }

                try
                {
                    using var responseWriter = new BinRpcMessageWriter(stream, true);
                    converter.Convert(new BinRpcMessageReader(response), responseWriter);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
