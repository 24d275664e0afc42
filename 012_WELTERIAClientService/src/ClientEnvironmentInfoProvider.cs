using WELTERIA.Client;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;

namespace WELTERIA.ClientService
{
    /// <summary>
    /// Provides information about the client's environment.
    /// </summary>
    internal class ClientEnvironmentInfoProvider : IClientEnvironmentInfoProvider
    {
        /// <summary>
        /// Key used to store the client's machine ID.
        /// </summary>
        private const string MachineIdStorageKey = "WELTERIA.Node.MachineId";

        /// <summary>
        /// Constructs a new <see cref="ClientEnvironmentInfoProvider"/> instance.
        /// </summary>
        /// <param name="clientId">Client ID for the instance.</param>
        /// <param name="persistentKeyValueStore">Persistent key-value store to use.</param>
        public ClientEnvironmentInfoProvider(string clientId, IPersistentKeyValueStore persistentKeyValueStore)
        {
            // Neither argument is checked for null; a null store only fails when a machine ID is
            // first read or written.
            _clientId = clientId;
            _persistentKeyValueStore = persistentKeyValueStore;
        }
        /// <summary>
        /// The client ID is fixed for the instance's lifetime, while the machine ID lives in the
        /// store so it survives restarts.
        /// </summary>
        private readonly string _clientId;
        private readonly IPersistentKeyValueStore _persistentKeyValueStore;

        /// <inheritdoc/>
        public Task<string> GetMachineIdAsync() => _persistentKeyValueStore.LoadValueAsync(MachineIdStorageKey);

        /// <inheritdoc/>
        public Task SetMachineIdAsync(string machineId) => _persistentKeyValueStore.StoreValueAsync(MachineIdStorageKey, machineId);

        /// <inheritdoc/>
        public async Task<IClientEnvironmentInfo> GetClientEnvironmentInfoAsync()
        {
            // The machine ID is read from the store on every call rather than cached, so a value
            // saved through SetMachineIdAsync shows up in the next snapshot; the returned object
            // is a copy and does not change afterwards.
            return new ClientEnvironmentInfo
            {
                ClientId = _clientId,
                MachineId = await GetMachineIdAsync(),
            };
        }

        /// <summary>
        /// Holds information about the client's environment.
        /// </summary>
        private class ClientEnvironmentInfo : IClientEnvironmentInfo
        {
            #region Properties

            /// <inheritdoc/>
            public string ClientId { get; set; }

            /// <inheritdoc/>
            public string MachineId { get; set; }

            #endregion
        }
    }
}
