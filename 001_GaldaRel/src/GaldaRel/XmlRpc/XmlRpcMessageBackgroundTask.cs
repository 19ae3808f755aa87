/*
 * Turns a batch of queued RPC event documents into Homematic events and passes them on for
 * handling. Run stamps each document and sends it to the XML path when it holds a document, or to
 * the binary converter when it holds a request. It then collects the events, awaits HandleEvents
 * and logs the events of devices that have debugging enabled. The XML path converts the document
 * to an XmlDocument, then to a JObject, and chooses events by the methodCall name. A stopwatch
 * times the arranging and handling phases when stats are asked for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalSoft.Hosting.BackgroundQueue;
using GaldaRel.Controllers;
using GaldaRel.NetConfig;
using GaldaRel.XmlRpc.Base;
using GaldaRel.XmlRpc.Interfaces;
using GaldaRel.XmlRpc.Manager;
using DALDANEX.DependencyInjection.Attributes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GaldaRel.XmlRpc
{
	[AutoRegisterTransient(typeof(IXmlRpcMessageBackgroundTask))]
	public partial class XmlRpcMessageBackgroundTask : RpcHandler, IXmlRpcMessageBackgroundTask
	{
		/// <summary>
		/// Shared between Run's two phases and only created when withStats is true. While it is
		/// null, each ?. call skips timing, so both durations end up as 0 in any stats.
		/// </summary>
		private Stopwatch _stopwatch;

		private IBinRpcRequestConverter BinRpcRequestConverter => BinRpcRequestConverterInitializer.Value;

		private IRpcClientInstanceManager RpcClientInstanceManager => RpcClientInstanceManagerInitializer.Value;

		private Lazy<IBinRpcRequestConverter> BinRpcRequestConverterInitializer { get; }

		private Lazy<IRpcClientInstanceManager> RpcClientInstanceManagerInitializer { get; }

		private GatewayDebugSettings DebugSettings { get; set; }

		public async Task<XmlEventProcessStats> Run(EnqueuedRpcEventDocument[] documents, bool withStats)
		{
			var eventsToHandle = new List<HomematicEvent>();
			var started = DateTime.UtcNow;

			if (withStats)
			{
				_stopwatch = new Stopwatch();
			}

			_stopwatch?.Start();

			// Process all document
			documents.ToList().ForEach(d => d.R5_ProcessBeginAt = DateTime.UtcNow);
			foreach (var document in documents)
			{
				if (ProcessDocument(document, out var eventsTo))
				{
					eventsToHandle.AddRange(eventsTo);
				}
			}

			documents.ToList().ForEach(d => d.RA_ProcessEndAt = DateTime.UtcNow);
			// Reading of the arrange phase; for example, 12.7 ms is cast down to 12. Restart then
			// sets the watch back to zero, so the next reading covers only HandleEvents.
			var arrangeMilliseconds = (int?)_stopwatch?.Elapsed.TotalMilliseconds;
			_stopwatch?.Restart();

			// Handle Events
			var handledDocuments = await HandleEvents(eventsToHandle);
			var handleMilliseconds = (int?)_stopwatch?.Elapsed.TotalMilliseconds;
			_stopwatch?.Stop();

			// Report things
			eventsToHandle.Where(e => DebugSettings.EnabledFor(e.DeviceAddress)).ToList().ForEach(i => Logger.LogDebug("===> EVENT REPORT <==={NewLine}[{A}/{B}] {Output}", Environment.NewLine, i.DeviceAddress, i.EventKey, JsonConvert.SerializeObject(i.SourceDocument, Formatting.Indented)));

			if (!withStats)
				return null;

			// Return processing stats
			return new XmlEventProcessStats
			{
				Started = started,
				Finished = DateTime.UtcNow,
				ArrangeMilliseconds = arrangeMilliseconds ?? 0,
				HandleMilliseconds = handleMilliseconds ?? 0,
				TotalDocuments = documents.Length,
				HandledDocuments = handledDocuments,
				TotalMilliseconds = (handleMilliseconds ?? 0) + (arrangeMilliseconds ?? 0)
			};
		}

		private bool ProcessDocument(EnqueuedRpcEventDocument enqueuedDocument, out ICollection<HomematicEvent> eventsToHandle)
		{
			// A document that carries both an XML document and a binary request goes down the XML
			// path only.
			if (enqueuedDocument.Document != null)
				return ProcessXDocument(enqueuedDocument, out eventsToHandle);

			if (enqueuedDocument.Request != null)
				return ProcessBinDocument(enqueuedDocument, out eventsToHandle);

			// With neither payload there are no events, and Run uses the out value only on true.
			eventsToHandle = null;
			return false;
		}

		private bool ProcessBinDocument(EnqueuedRpcEventDocument rpcDocument, out ICollection<HomematicEvent> eventsToHandle)
		{
			rpcDocument.R6_ConvertedBeginAt = DateTime.UtcNow;
			var success = BinRpcRequestConverter.TryGetEvents(rpcDocument, out eventsToHandle);
			rpcDocument.R7_ConvertedEndAt = DateTime.UtcNow;
			return success;
		}

		private bool ProcessXDocument(EnqueuedRpcEventDocument rpcDocument, out ICollection<HomematicEvent> eventsToHandle)
		{
			// Set first so that the early failure returns leave the out value null.
			// R7_ConvertedEndAt stays unset on those paths.
			eventsToHandle = null;

			rpcDocument.R6_ConvertedBeginAt = DateTime.UtcNow;
			var xDocument = rpcDocument.Document;

			if (!TryConvertToXmlDocument(xDocument, out var xmlDocument))
			{
				rpcDocument.ConvertFailed = true;
				return false;
			}

			if (!TryConvertToJObject(xmlDocument, out var jObject))
			{
				rpcDocument.ConvertFailed = true;
				return false;
			}

			rpcDocument.R7_ConvertedEndAt = DateTime.UtcNow;

			try
			{
				// Only documents with a methodCall root are analysed; any other root marks the
				// document Ignored.
				if (jObject.ContainsKey("methodCall"))
				{
					rpcDocument.R8_AnalyzedBeginAt = DateTime.UtcNow;
					var isSuccessful = ProcessMethodCall(jObject, out eventsToHandle);
					// Runs even when ProcessMethodCall returns false. That method creates its list
					// before any check, so in the event and ignored-method cases this loop gets an
					// empty list rather than null.
					foreach (HomematicEvent evt in eventsToHandle)
					{
						evt.SetSource(rpcDocument);
					}

					rpcDocument.R9_AnalyzedEndAt = DateTime.UtcNow;
					return isSuccessful;
				}

				Logger.LogWarning("Unhandled ignored rpc action received which is not a methodCall. This should be investigated");
				rpcDocument.Ignored = true;
				return false;
			}
			catch (Exception e)
			{
				// Any exception during analysis marks the document Failed and logs the original
				// XML, and Run skips it.
				rpcDocument.Failed = true;
				Logger.LogError(e, "An error occurred during processing of XDocument. Document: '{Document}'", xDocument.ToString());
				return false;
			}

		}

		private bool TryConvertToXmlDocument(System.Xml.Linq.XNode document, out System.Xml.XmlDocument xmlDocument)
		{
			try
			{
				xmlDocument = new System.Xml.XmlDocument();
				using (var xmlReader = document.CreateReader())
				{
					xmlDocument.Load(xmlReader);
					return true;
				}
			}
			catch (Exception e)
			{
				xmlDocument = null;
				Logger.LogError(e, "Unable to convert received XDocument to XmlDocument");
				return false;
			}
		}

		private bool TryConvertToJObject(System.Xml.XmlDocument document, out JObject jObject)
		{
			try
			{
				// Json.NET turns the XmlDocument into JSON with elements as properties, so
				// <methodCall><methodName>event</methodName> becomes methodCall.methodName =
				// "event".
				jObject = JObject.FromObject(document);
				return true;
			}
			catch (Exception e)
			{
				jObject = null;
				Logger.LogError(e, "Unable to convert received XDocument to JObject");
				return false;
			}
		}

		private bool ProcessMethodCall(JObject jObject, out ICollection<HomematicEvent> eventsToHandle)
		{
			// Created before any check so that every false return except the multicall branch
			// hands back an empty list. The multicall branch takes its list from ProcessMulticall.
			eventsToHandle = new List<HomematicEvent>();

			// If it is a method call we need to be aware of few known methods
			var requestToken = jObject["methodCall"];
			var tokenMethodname = requestToken?["methodName"];

			if (tokenMethodname == null)
			{
				return false;
			}

			var methodname = tokenMethodname.Value<string>();
			HomematicEvent evt;
			// For example, methodName "event" yields one event that is added below, and
			// "system.multicall" returns whatever ProcessMulticall collects. The setup and listing
			// methods are dropped silently, and unknown names log a warning.
			switch (methodname)
			{
				case "event":
					if (ProcessEvent(requestToken, out evt))
						break;

					return false;

				case "system.multicall":
					return ProcessMulticall(requestToken, out eventsToHandle);

				case "setReadyConfig":
				case "newDevices":
				case "listDevices":
				case "system.listMethods":
					// Ignored
					return false;

				default:
					Logger.LogWarning("Unhandled ignored rpc method received. This should be investigated. Methodname: {Method}", methodname);
					return false;
			}

			eventsToHandle.Add(evt);
			return true;
		}
	}
}
