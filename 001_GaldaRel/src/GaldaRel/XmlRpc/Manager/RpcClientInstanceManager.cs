/*
 * Creates, initializes, deinitializes and tracks one RpcClient per Homematic interface type for
 * each user. The interface types and their naming rules come from RpcInterfaceConfigAttribute on
 * the BidCosInterface members, read once by reflection into descriptors. AddRpcClientInstance
 * creates clients only for the types a user lacks, stores them in the inventory, and then
 * initializes all of that user's clients concurrently. RemoveRpcClientInstance deinitializes them
 * concurrently before dropping them from the inventory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using GaldaRel.Homematic.Api;
using GaldaRel.NetConfig.Interfaces;

using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GaldaRel.XmlRpc.Manager
{
	/// <summary>
	/// Placed on BidCosInterface members. Its two strings become the descriptor that builds each
	/// client's unique interface name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RpcInterfaceConfigAttribute : Attribute
	{
		private string InterfaceNamePrefix { get; }

		private string InterfaceNamePattern { get; }

		public RpcInterfaceDescriptor DescriptorOf(BidCosInterface member)
		{
			var descriptor = new RpcInterfaceDescriptor
			{
				Interface = member,
				UniqueInterfaceNamePrefix = InterfaceNamePrefix,
				UniqueInterfaceNamePattern = InterfaceNamePattern
			};

			return descriptor;
		}

		public RpcInterfaceConfigAttribute(string interfaceNamePrefix, string interfaceNamePattern)
		{
			InterfaceNamePrefix = interfaceNamePrefix;
			InterfaceNamePattern = interfaceNamePattern;
		}
	}

	public class RpcInterfaceDescriptor
	{
		public BidCosInterface Interface { get; set; }

		public string UniqueInterfaceNamePrefix { get; set; }

		public string UniqueInterfaceNamePattern { get; set; }

		/// <summary>
		/// Only the pattern has {host} and {user} replaced, ignoring case, because Replace applies
		/// to the pattern string before the prefix is joined. Example: prefix "P_", pattern
		/// "{HOST}-{user}", host "ccu" and user "u1" give "P_ccu-u1". A null pattern, host or user
		/// counts as empty.
		/// </summary>
		public string UniqueInterfaceName(string hostname, string username)
		{
			var result = $"{UniqueInterfaceNamePrefix}" +
				$"{(UniqueInterfaceNamePattern ?? "")}"
				.Replace("{host}", hostname ?? "", StringComparison.OrdinalIgnoreCase)
				.Replace("{user}", username ?? "", StringComparison.OrdinalIgnoreCase);
			return result;
		}
	}

	[AutoRegisterSingleton(typeof(IRpcClientInstanceManager))]
	public partial class RpcClientInstanceManager : BaseDiServiceLoggable, IRpcClientInstanceManager
	{
		/// <summary>
		/// Looks up the enum field named by the value. A value that matches no member name finds
		/// nothing and returns false. Inherited attributes are not read.
		/// </summary>
		private static bool TryGetAttributeOfType<T>(Enum enumVal, out T existingAttribute) where T : Attribute
		{
			existingAttribute = null;

			var enumType = enumVal.GetType();
			var memberInfo = enumType.GetMember(enumVal.ToString());
			if (!memberInfo.Any())
			{
				return false;
			}

			existingAttribute = memberInfo[0].GetCustomAttribute<T>(false);
			return (existingAttribute != null);
		}

		private IReadOnlyDictionary<BidCosInterface, RpcInterfaceDescriptor> AvailableRpcInterfaceTypeConfigurations
		{
			get
			{
				// After the first build the map is non-empty, so later reads skip the lock.
				if (RpcInterfaceDescriptors.Any())
				{
					return RpcInterfaceDescriptors;
				}
				// A thread that waited on the lock rebuilds the same entries, and AddOrUpdate with
				// identical descriptors keeps that harmless.
				lock (InitLock)
				{
					// Every member except Unknown needs the attribute. A single missing attribute
					// makes this property throw InvalidOperationException, so no client can be
					// created.
					var descriptors = from enumMember in Enum.GetValues<BidCosInterface>()
									  where enumMember != BidCosInterface.Unknown
									  let interfaceMember = (BidCosInterface)enumMember
									  select GetInterfaceDescriptor(interfaceMember);

					descriptors.ToList().ForEach(i => RpcInterfaceDescriptors.AddOrUpdate(i.Interface, i, (_, _) => i));
					return RpcInterfaceDescriptors;

					RpcInterfaceDescriptor GetInterfaceDescriptor(BidCosInterface interfaceMember)
					{
						if (!TryGetAttributeOfType(interfaceMember, out RpcInterfaceConfigAttribute configAttributeForInterface))
						{
							throw new InvalidOperationException($"Enum member '{interfaceMember}' " +
								$"of enum '{nameof(BidCosInterface)}' is not attributed with " +
								$"attribute '{nameof(RpcInterfaceConfigAttribute)}' which is required");
						}

						var descriptor = configAttributeForInterface.DescriptorOf(interfaceMember);
						return descriptor;
					}
				}
			}
		}

		/// <summary>
		/// Use this <paramref name="centralUnitAddress"/> to query the user's authorization rights,
		/// as this address specifies the Users HomeMaticeIP.
		/// </summary>
		private RpcClient CreateRpcClientInterface(BidCosInterface interfaceType, string centralUnitAddress,
			string authorizationUsername, string authorizationPassword,
			string username)
		{
			// Throws KeyNotFoundException for a type with no descriptor, which is the case for
			// Unknown.
			var uniqueInterfaceName = AvailableRpcInterfaceTypeConfigurations[interfaceType]
				.UniqueInterfaceName(centralUnitAddress, username);

			// The client is configured fluently with credentials, interface type and unique name,
			// host address and owning user. It is not initialized here.
			var rpcClientInterface = ServiceProvider.GetRequiredService<RpcClient>()
				.WithAuthorization(authorizationUsername, authorizationPassword)
				.ForInterface(interfaceType, uniqueInterfaceName)
				.AtHomematicHost(centralUnitAddress)
				.ForUser(username);

			return rpcClientInterface;
		}

		private async Task<RpcClient> InitializeRpcInterface(RpcClient rpcClient)
		{
			var dockerHost = Router.DockerHost;
			var gatewayHost = NetworkConfiguration.ExposedRpcInterfaceAddress;
			var binGatewayHost = NetworkConfiguration.ExposedBinRpcInterfaceAddress;
			string homematicHost, callbackUrl;

			// CuxD is registered on the BIN-RPC address with an empty callback path. Every other
			// known type uses the XML-RPC address and a path ending in its type name, for example
			// "/Homematic/XmlRpc/HmIp".
			switch (rpcClient.InterfaceType)
			{
				case BidCosInterface.BidCosRf:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.Hvl:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.HmIp:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.BidCosWired:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.VirtualDevices:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.CuxD:
					homematicHost = binGatewayHost;
					callbackUrl = string.Empty;
					break;

				// Unknown and undefined types are logged and yield null instead of a client.
				case BidCosInterface.Unknown:
				default:
					Logger.LogError("Init RpcInterface ({RpcClientInterfaceType}) failed: Invalid InterfaceType", rpcClient.InterfaceType);
					return null;
			}

			// The awaited result of Init is itself a task. Awaiting it as well makes this method
			// finish only after that inner work completes.
			var task = await rpcClient.Init(homematicHost, callbackUrl, dockerHost);
			await task;

			return rpcClient;
		}

		private async Task<RpcClient> DeInitializeRpcInterface(RpcClient rpcClient)
		{
			string homematicHost, callbackUrl;

			var gatewayHost = NetworkConfiguration.ExposedRpcInterfaceAddress;
			var binGatewayHost = NetworkConfiguration.ExposedBinRpcInterfaceAddress;

			// Chooses the host and callback exactly as InitializeRpcInterface does, and passes the
			// router's Docker host the same way.
			switch (rpcClient.InterfaceType)
			{
				case BidCosInterface.BidCosRf:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.Hvl:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.HmIp:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.BidCosWired:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.VirtualDevices:
					homematicHost = gatewayHost;
					callbackUrl = $"/Homematic/XmlRpc/{rpcClient.InterfaceType}";
					break;

				case BidCosInterface.CuxD:
					homematicHost = binGatewayHost;
					callbackUrl = string.Empty;
					break;

				case BidCosInterface.Unknown:
				default:
					Logger.LogError("DeInit RpcInterface ({RpcClientInterfaceType}) failed: Invalid InterfaceType", rpcClient.InterfaceType);
					return null;
			}

			var task = await rpcClient.DeInit(homematicHost, callbackUrl, Router.DockerHost);
			await task;

			return rpcClient;
		}

		private async Task<RpcInterfaceInitialization> InitializeRpcInterfaces(IEnumerable<RpcClient> rpcClients)
		{
			// All clients are started before any is awaited, so they run concurrently. WhenAll
			// keeps the input order in its results.
			var initializationTasks = rpcClients.Select(InitializeRpcInterface).ToList();
			var finishedTasks = await Task.WhenAll(initializationTasks);
			var finishedClients = finishedTasks.ToList();
			// Success requires every client to be initialized, while UnAuthorized needs just one
			// unauthorized client. With no clients, Success is true and the status list is empty.
			var initializationResult = new RpcInterfaceInitialization
			{
				Success = finishedClients.All(it => it.Initialized),
				UnAuthorized = finishedClients.Any(it => it.Unauthorized),
				InterfaceStatus = finishedClients.Select(c => new RpcInterfaceInitStatus
				{
					Initialized = c.Initialized,
					Unauthorized = c.Unauthorized,
					Interface = c.InterfaceType,
					Unavailable = c.Unavailable
				}).ToList()
			};
			return initializationResult;
		}

		private async Task<RpcInterfaceInitialization> InitializeRpcInterfaces(string username)
		{
			// Covers every client the user has, including ones that were already present before
			// this call.
			var userRpcClients = RpcClientInstanceInventory.RpcClientsOfUser(username).Values;
			var result = await InitializeRpcInterfaces(userRpcClients);
			return result;
		}
	}

	public partial class RpcClientInstanceManager
	{
		/// <summary>
		/// Filled on the first read of AvailableRpcInterfaceTypeConfigurations and only read after
		/// that.
		/// </summary>
		private ConcurrentDictionary<BidCosInterface, RpcInterfaceDescriptor> RpcInterfaceDescriptors { get; set; } = new ConcurrentDictionary<BidCosInterface, RpcInterfaceDescriptor>();
		private object InitLock { get; } = new object();

		public RpcClientInstanceManager(IServiceProvider serviceProvider,
										IHConnectRouter router,
										IRpcClientInstanceInventory rpcClientInstanceInventory,
										IGatewayNetworkConfiguration networkConfiguration) : base(serviceProvider)
		{
			Router = router;
			RpcClientInstanceInventory = rpcClientInstanceInventory;
			NetworkConfiguration = networkConfiguration;
		}

		private IHConnectRouter Router { get; }
		private IRpcClientInstanceInventory RpcClientInstanceInventory { get; }
		private IGatewayNetworkConfiguration NetworkConfiguration { get; }

		public bool RpcClientOfInterface(string interfaceName, out RpcClient rpcClient)
		{
			return RpcClientInstanceInventory.RpcClientOfInterface(interfaceName, out rpcClient);
		}

		public IEnumerable<RpcClient> RpcClientsOfUser(string username)
		{
			return RpcClientInstanceInventory.RpcClientsOfUser(username).Values;
		}

		public IEnumerable<RpcClient> ObservableClients()
		{
			return RpcClientInstanceInventory.ObservableClients();
		}

		public IEnumerable<RpcClient> AllRpcClients()
		{
			return RpcClientInstanceInventory.AllRcpClients();
		}

		public async Task<List<RpcClient>> RemoveRpcClientInstance(string username)
		{
			var rpcClients = RpcClientInstanceInventory.RpcClientsOfUser(username);
			// If any DeInit throws, WhenAll rethrows, Remove is not reached and the user stays in
			// the inventory.
			var tasks = rpcClients.Values.Select(DeInitializeRpcInterface);
			var cleanupRequests = await Task.WhenAll(tasks);
			// Entries are null for clients whose type had no host choice.
			var finishedRequests = cleanupRequests.ToList();
			RpcClientInstanceInventory.Remove(username);
			return finishedRequests;
		}

		public async Task<RpcInterfaceInitialization> AddRpcClientInstance(string centralUnitAddress,
			string authorizationUsername, string authorizationPassword,
			string username)
		{
			var rpcClients = RpcClientInstanceInventory.RpcClientsOfUser(username);
			var availableInterfaces = AvailableRpcInterfaceTypeConfigurations.Keys;
			// Only missing types get new clients. Existing clients keep the address and
			// credentials they were created with, even if this call passes new ones. Example: a
			// user who already has BidCosRf and HmIp gets new clients for the other described
			// types only.
			var missingRpcInterfaces = availableInterfaces.Except(rpcClients.Select(c => c.Key));

			// ensure that each available rpcInterface is represented by an instance in our inventory
			var newRpcClients = missingRpcInterfaces.Select(rpcInterfaceToCreate => CreateRpcClientInterface(rpcInterfaceToCreate, centralUnitAddress,
				authorizationUsername, authorizationPassword, username)).ToList();
			newRpcClients.ForEach(rpcClient => RpcClientInstanceInventory.AddOrUpdate(username, rpcClient));

			// Initialization runs after the inventory update, so the lookup by user includes the
			// new clients.
			var initialization = await InitializeRpcInterfaces(username);
			return initialization;
		}
	}
}
