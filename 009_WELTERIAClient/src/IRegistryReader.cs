/*
 * Navigates disposable registry keys from the local-machine or current-user roots by subkey path,
 * listing value names and the values under each name.
 */
using System;
using System.Collections.Generic;

namespace WELTERIA.Client
{
    public interface IRegistryReader : IDisposable
    {
        IRegistryReader RootLocalMachine { get; }

        IRegistryReader RootCurrentUser { get; }

        IRegistryReader GetSubKey(String registryPath);

        IEnumerable<String> GetValueNames();

        IEnumerable<String> GetValues(String name);
    }
}
