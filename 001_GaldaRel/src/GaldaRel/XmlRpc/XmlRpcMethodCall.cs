/*
 * Builds one XML-RPC method call and sends it to the Homematic interface chosen with ForInterface.
 * A caller constructs it with a service provider, sets the interface, command and parameters
 * through the chaining methods, then awaits Execute. Execute maps the interface to a port and
 * either serializes the call to XML and posts it over HTTP, or, for CuxD, encodes it as binary RPC
 * over a TcpClient held by the instance. Each path reports its outcome as an RpcCommandResult
 * instead of throwing, and Dispose closes the TcpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using HConnectApiClients.Clients.Interfaces;
using GaldaRel.XmlRpc.Base;
using GaldaRel.XmlRpc.Enums;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.XmlRpc
{
	[XmlRoot("methodCall")]
	public class XmlRpcMethodCall : IDisposable
	{
		[XmlNamespaceDeclarations]
		public XmlSerializerNamespaces Namespaces { get; }

		[XmlElement("methodName")]
		public string MethodName { get; set; }

		[XmlElement("params")]
		public XmlRpcParams Parameters { get; set; }

		/// <summary>
		/// Created on the first binary call and reused by later Execute calls on the same instance
		/// until Dispose.
		/// </summary>
		private TcpClient TcpClient { get; set; }

		private BidCosInterface InterfaceType { get; set; }

		private IServiceProvider ServiceProvider { get; }

		private ILogger Logger { get; }

		public void Dispose()
		{
			TcpClient?.Close();
			TcpClient?.Dispose();

			GC.SuppressFinalize(this);
		}

		private async Task<RpcCommandResult> ExecuteBinRpcRequest(string hostname, int portnumber)
		{
			if (TcpClient != null)
				return await BinRpcPost();

			TcpClient = new TcpClient();

			var result = TcpClient.BeginConnect(hostname, portnumber, null, null);
			// Blocks the calling thread for up to 4 seconds while it waits for the connection.
			var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(4));

			if (success)
				return await BinRpcPost();

			// A CuxD host that cannot be reached is reported as a success with the result {}, not
			// as a failure.
			if (InterfaceType == BidCosInterface.CuxD)
				return RpcCommandResult.Success("{}", InterfaceType);

			Logger.LogError("Unable to connect to host '{Host}' at port '{Port}'", hostname, portnumber);
			return RpcCommandResult.Fail($"Unable to connect to RpcServer: {hostname}:{portnumber}", InterfaceType);
		}

		private async Task<RpcCommandResult> BinRpcPost()
		{
			try
			{
				// A dropped CuxD connection gives the same {} success. Other interfaces go on, and
				// GetStream on an unconnected client throws into the catch.
				if (!TcpClient.Connected)
				{
					if (InterfaceType == BidCosInterface.CuxD)
						return RpcCommandResult.Success("{}", InterfaceType);
				}

				var request = new BinRpcRequest(string.Empty)
				{
					Method = MethodName,
					Parameters = Parameters?.ToSimpleParameters() ?? new List<object>()
				};

				var requestMessage = request;
				var converter = new BinRpcMessageConverter();

				var binaryMemoryStream = new MemoryStream();
				// The request is encoded into memory first so that the whole message can then be
				// copied to the socket in one pass.
				var binaryWriter = new BinRpcMessageWriter(binaryMemoryStream, false);
				var messageReader = new BinRpcMessageReader(requestMessage);
				converter.Convert(messageReader, binaryWriter);

				var networkStream = TcpClient.GetStream();

				binaryMemoryStream.Position = 0;
				await binaryMemoryStream.CopyToAsync(networkStream); //write across the network

				// Waits 100 ms after sending before it reads the reply from the same stream.
				await Task.Delay(100);

				var reader = new BinRpcBinaryMessageReader(networkStream);
				var responseMessageBuilder = new BinRpcMessageBuilder(string.Empty);
				converter.Convert(reader, responseMessageBuilder);
				var responseMessage = (BinRpcResponse)responseMessageBuilder.Result;

				// The returned text is the builder's debug output of the decoded response, not the
				// typed BinRpcResponse.
				var foundContent = responseMessageBuilder.Debug.Writer.ToString();

				return RpcCommandResult.Success(foundContent, InterfaceType);
			}
			catch (Exception e)
			{
				// Any failure while encoding, sending or decoding becomes a Fail result that
				// carries the exception message.
				return RpcCommandResult.Fail("Unhandled exception occured in BinRpcPost: " + e.Message, InterfaceType);
			}
		}

		private async Task<RpcCommandResult> HttpPost(
			string authorizationUsername, string authorizationPassword,
			string url, string xmlString,
			int timeoutMilliSeconds, bool isInitOrDeInit, bool enableTrace = false, string traceIdentifier = "")
		{
			// Nothing to send is treated as a success with an empty result.
			if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(xmlString))
			{
				return RpcCommandResult.Success(string.Empty, InterfaceType);
			}

			var clientApi = ServiceProvider.GetRequiredService<IXmlRpcApiClient>();
			var result = await clientApi.PostAsync(
				url,
				authorizationUsername,
				authorizationPassword,
				xmlString,
				null,
				timeoutMilliSeconds,
				isInitOrDeInit, enableTrace, traceIdentifier);

			if (result == null)
				return RpcCommandResult.Fail("Xml rpc request failed", InterfaceType);

			// The API client's literal "UNAUTHORIZED" reply becomes a failure flagged with true;
			// any other text is the successful result.
			return result.Equals("UNAUTHORIZED")
				? RpcCommandResult.Fail("Xml rpc request not authorized", InterfaceType, true)
				: RpcCommandResult.Success(result, InterfaceType);
		}

		private XmlRpcMethodCall()
		{
			InterfaceType = BidCosInterface.Unknown;
		}

		private string Serialize()
		{
			var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8, Indent = false };
			using var sw = new StringWriter();
			var serializer = new XmlSerializer(typeof(XmlRpcMethodCall));

			var writer = XmlWriter.Create(sw, xmlWriterSettings);
			serializer.Serialize(writer, this, Namespaces);

			var sx = sw.ToString();

			// Strips the p4:type attribute and its namespace declaration, which the serializer
			// writes for values held in object-typed members such as XmlRpcParam.Value. What is
			// left is plain XML-RPC, such as <value><i4>5</i4></value>.
			return Regex.Replace(sx, " p4:type=\"[a-zA-Z]+\" xmlns:p4=\"[a-zA-Z:/.0-9-]+\"", "");
		}

		public async Task<RpcCommandResult> Execute(
			string authorizationUsername, string authorizationPassword,
			RpcClient client,
			int timeoutMilliSeconds, bool isInitOrDeInit = false, bool enableTrace = false, string traceIdentifier = "")
		{
			var isBinRpcRequest = false;
			int port;
			string interfaceUrl;

			switch (InterfaceType)
			{
				case BidCosInterface.BidCosRf:
					port = 2001;
					interfaceUrl = $"http://{client.HomematicHostname}:{port}/";
					break;

				case BidCosInterface.Hvl:
					port = 8301;
					interfaceUrl = $"http://{client.HomematicHostname}:{port}/";
					break;

				case BidCosInterface.BidCosWired:
					port = 2000;
					interfaceUrl = $"http://{client.HomematicHostname}:{port}/";
					break;

				case BidCosInterface.HmIp:
					port = 2010;
					interfaceUrl = $"http://{client.HomematicHostname}:{port}/";
					break;

				case BidCosInterface.VirtualDevices:
					port = 9292;
					interfaceUrl = $"http://{client.HomematicHostname}:{port}/groups/";
					break;

				case BidCosInterface.CuxD:
					port = 8701;
					interfaceUrl = $"xmlrpc_bin://{client.HomematicHostname}:{port}/";
					// CuxD ignores the timeoutMilliseconds.
					isBinRpcRequest = true;
					break;

				case BidCosInterface.Unknown:
					return RpcCommandResult.Fail($"Unknown InterfaceType {InterfaceType}", InterfaceType);

				default:
					return RpcCommandResult.Fail($"Unknown InterfaceType {InterfaceType}", InterfaceType);
			}

			try
			{
				RpcCommandResult result;

				if (isBinRpcRequest)
				{
					result = await ExecuteBinRpcRequest(client.HomematicHostname, port);
				}
				else
				{
					var serializedXml = Serialize();

					Logger.LogTrace("===> XmlRpc method call@{ServerUrl}: {Parameter}", interfaceUrl, serializedXml);

					result = await HttpPost(authorizationUsername, authorizationPassword, interfaceUrl, serializedXml, timeoutMilliSeconds, isInitOrDeInit, enableTrace, traceIdentifier);

					Logger.LogTrace("<=== XmlRpc method call result@{ServerUrl}: {Result} | {Error}", interfaceUrl, result.Result, result.ErrorMessage);
				}

				return result;
			}
			catch (Exception e)
			{
				// Exceptions from serializing or posting are turned into a Fail result for the
				// current interface.
				return RpcCommandResult.Fail($"Unhandled Exception thrown for InterfaceType {InterfaceType}: {e.Message}", InterfaceType);
			}
		}

		public XmlRpcMethodCall(IServiceProvider serviceProvider)
		{
			// The provider is required because it supplies the logger now and the XML-RPC API
			// client at send time.
			ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
			Namespaces = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, "urn:DefaultNamespace") });
			Logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType());
		}

		public XmlRpcMethodCall ForInterface(BidCosInterface interfaceType)
		{
			InterfaceType = interfaceType;
			return this;
		}

		public XmlRpcMethodCall WithCommand(XmlRpcClientCommand command)
		{
			// Stores the command as its XML-RPC method name, which Serialize writes into the
			// methodName element.
			MethodName = command.ToXmlRpcMethodname();
			return this;
		}

		public XmlRpcMethodCall WithParameters(XmlRpcParams parameters)
		{
			Parameters = parameters;
			return this;
		}
	}
}
