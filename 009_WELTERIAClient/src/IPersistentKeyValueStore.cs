/*
 * Stores and loads string values by string key, both asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IPersistentKeyValueStore
    {
        Task StoreValueAsync(String key, String value);

        Task<String> LoadValueAsync(String key);
    }
}
