/*
 * Keeps RpcClient instances in three concurrent maps so they can be found by user, by unique
 * interface name, or as the subset whose events are observed. AddOrUpdate writes a client into
 * every map that applies. Remove drops all of a user's clients from all three maps. Every key
 * compares strings ignoring case, so "UserA" and "usera" address the same entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;

namespace GaldaRel.XmlRpc.Manager
{
    [AutoRegisterSingleton(typeof(IRpcClientInstanceInventory))]
    public partial class RpcClientInstanceInventory : BaseDiServiceLoggable, IRpcClientInstanceInventory
    {
        /// <summary>
        /// Holds one client per interface type for each user, because the inner map is keyed by
        /// BidCosInterface.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<BidCosInterface, RpcClient>> InventoryByUser { get; }
        private ConcurrentDictionary<string, RpcClient> InventoryByInterfaceName { get; }
        /// <summary>
        /// Holds only BidCosRf and Hvl clients, keyed by interface name.
        /// </summary>
        private ConcurrentDictionary<string, RpcClient> InventoryOfObservable { get; }

        /// <summary>
        /// Get List of already initialized or to be initialized RpcClient interfaces (not nessessarily initialized)
        /// </summary>
        public IEnumerable<RpcClient> AllRcpClients()
        {
            return InventoryByInterfaceName.Values;
        }

        public IEnumerable<RpcClient> ObservableClients()
        {
            // Copied to a list so callers iterate a fixed set while clients are added or removed.
            return InventoryOfObservable.Values.ToList();
        }

        public IReadOnlyDictionary<BidCosInterface, RpcClient> RpcClientsOfUser(string username)
        {
            if (!InventoryByUser.TryGetValue(username, out var userInventory))
            {
                // An unknown user gets a new empty dictionary rather than null. A known user gets
                // the live inner map, which a later Remove empties.
                return new Dictionary<BidCosInterface, RpcClient>();
            }

            return userInventory;
        }

        public bool RpcClientOfInterface(string interfaceName, out RpcClient rpcClient)
        {
            return InventoryByInterfaceName.TryGetValue(interfaceName, out rpcClient);
        }

        public void AddOrUpdate(string username, RpcClient rpcClient)
        {
			// Only BidCosRf and Hvl clients join the observable set. Other types go into the other
			// two maps only.
			switch (rpcClient.InterfaceType)
			{
				case BidCosInterface.BidCosRf:
				case BidCosInterface.Hvl:
                    InventoryOfObservable.AddOrUpdate(rpcClient.InterfaceName, _ => rpcClient, (_,_) => rpcClient);
                    break;
            }

            InventoryByInterfaceName.AddOrUpdate(rpcClient.InterfaceName, _ => rpcClient, (_,_) => rpcClient);
            // A later client of the same type for the same user replaces the earlier one in that
            // user's map.
            InventoryByUser.GetOrAdd(username, ValueFactory)
                .AddOrUpdate(rpcClient.InterfaceType, _ => rpcClient, (_, _) => rpcClient);

            ConcurrentDictionary<BidCosInterface, RpcClient> ValueFactory(string arg)
            {
                return new ConcurrentDictionary<BidCosInterface, RpcClient>();
            }
        }

        public void Remove(string username)
        {
            if (!InventoryByUser.TryRemove(username, out var userInventory))
            {
                return;
            }

            // The user entry is removed first. Its clients are then copied to a list, and their
            // interface names are removed from the other two maps.
            userInventory.Values.ToList().ForEach(rpcClient =>
            {
                _ = InventoryByInterfaceName.TryRemove(rpcClient.InterfaceName, out _);
                _ = InventoryOfObservable.TryRemove(rpcClient.InterfaceName, out _);
            });

            // Emptying the detached map means any caller still holding it from RpcClientsOfUser
            // sees no clients.
            userInventory.Clear();
        }
    }

    public partial class RpcClientInstanceInventory
    {
        public RpcClientInstanceInventory(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            InventoryByUser = new ConcurrentDictionary<string, ConcurrentDictionary<BidCosInterface, RpcClient>>(StringComparer.OrdinalIgnoreCase);
            InventoryByInterfaceName = new ConcurrentDictionary<string, RpcClient>(StringComparer.OrdinalIgnoreCase);
            InventoryOfObservable = new ConcurrentDictionary<string, RpcClient>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
