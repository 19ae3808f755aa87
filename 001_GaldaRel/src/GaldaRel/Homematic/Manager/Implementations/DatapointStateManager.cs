/*
 * Keeps one datapoint state repository per user, keyed by the lower-cased user name, for the
 * application's lifetime. AddStates creates the repository on first use and (re)loads it from a
 * state list. Every read or update first looks up the user's repository. When none exists, these
 * methods return an empty string or an empty dictionary, while a present repository itself returns
 * null for unknown ids.
 */
using GaldaRel.Controllers;
using GaldaRel.Homematic.Manager.Interfaces;
using DALDANEX.DependencyInjection.Attributes;
using DALDANEX.DependencyInjection.Base;
using DALDANEX.Homematic.ApiClient.Models.XmlApi;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GaldaRel.Homematic.Manager.Implementations
{
    [AutoRegisterSingleton(typeof(IDatapointStateManager))]
    public class DatapointStateManager : BaseDiServiceLoggable, IDatapointStateManager
    {
        /// <summary>
        /// Keys are lower-cased user names, so "Alice" and "alice" share one repository.
        /// </summary>
        private ConcurrentDictionary<string, IDatapointStateRepository> Repositories { get; } = new ConcurrentDictionary<string, IDatapointStateRepository>();

        public DatapointStateManager(IServiceProvider serviceProvider) : base(serviceProvider) { }

        public void AddStates(string username, StateList currentStatelist)
        {
            var key = username.ToLower();

            // The repository is created lazily through DI, and each call reloads its values.
            // Concurrent first calls may run the factory more than once, but only one instance is
            // kept.
            var repository = Repositories.GetOrAdd(key, CreateNewDatapointRepository);
            repository.Initialize(currentStatelist);
        }

        private IDatapointStateRepository CreateNewDatapointRepository(string username)
        {
            // ForUser returns the same instance, with the user name recorded for logging.
            return ServiceProvider.GetRequiredService<IDatapointStateRepository>().ForUser(username);
        }

        public string UpdateDatapointValue(string username, HomematicEvent homematicEvent)
        {
            var key = username.ToLower();

            var repository = Repositories.TryGetValue(key, out var value) ? value : default;
            return repository == null ? string.Empty : repository.UpdateDatapointValue(homematicEvent);
        }

        public string UpdateDatapointValue(string username, string datapointIseId, string value)
        {
            var key = username.ToLower();

            var repository = Repositories.TryGetValue(key, out var value1) ? value1 : default;
            return repository == null ? string.Empty : repository.UpdateDatapointValue(datapointIseId, value);
        }

        public string GetValue(string username, string iseId)
        {
            var key = username.ToLower();

            var repository = Repositories.TryGetValue(key, out var value) ? value : default;
            return repository == null ? string.Empty : repository.GetValue(iseId);
        }

        public Dictionary<int, string> GetDatapointValues(string username, params int[] iseIds)
        {
            var repository = Repositories.TryGetValue(username.ToLower(), out var value) ? value : default;
            if (repository == null)
                return new Dictionary<int, string>();

            // Duplicate ids are queried once, and ids whose value is null or empty are dropped.
            // Example: ids 5, 5, 7 with 7 unknown gives {5: value}.
            var result = iseIds
                .Distinct()
                .Select(iseId => new { Id = iseId, Value = repository.GetValue(iseId.ToString()) })
                .Where(item => !string.IsNullOrEmpty(item.Value))
                .ToDictionary(d => d.Id, d => d.Value);

            return result;
        }

        public string GetDatapointValue(string username, string statelistDatapointName, string datapointPostfix)
        {
            var key = username.ToLower();

            var repository = Repositories.TryGetValue(key, out var value) ? value : default;
            return repository == null ? string.Empty : repository.GetDatapointValue(statelistDatapointName, datapointPostfix);
        }
    }
}
