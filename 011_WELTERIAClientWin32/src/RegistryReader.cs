using Microsoft.Win32;

using System;
using System.Collections.Generic;

namespace WELTERIA.Client.Win32
{
    /// <summary>
    /// Read-only view over a registry key. Each reader returned by GetSubKey wraps a newly opened
    /// key that its caller owns and disposes.
    /// </summary>
    public class RegistryReader : IRegistryReader, IDisposable
    {
        // NOTE:
        // This must be static readonly so that this reference never gets GC'd.
        // Otherwise, it will hit an exception:
        // "AppDomain Exit while there are outstanding references to potentially unmanaged resources"
        public static readonly IRegistryReader LocalMachineRegistry =
            new RegistryReader(Registry.LocalMachine);

        // NOTE:
        // This must be static readonly so that this reference never gets GC'd.
        // Otherwise, it will hit an exception:
        // "AppDomain Exit while there are outstanding references to potentially unmanaged resources"
        public static readonly IRegistryReader CurrentUserRegistry =
            new RegistryReader(Registry.CurrentUser);
        
        private RegistryKey _regKey;

        /// <summary>
        /// Every reader, including subkey readers, exposes the same two static roots.
        /// </summary>
        public IRegistryReader RootLocalMachine => LocalMachineRegistry;
        public IRegistryReader RootCurrentUser => CurrentUserRegistry;

        private RegistryReader(RegistryKey regKey)
        {
            _regKey = regKey;
        }

        // It seems that RegistyKey implements IDisposable in a weird way so that the underlying registry handler is not supposed to be un-referenced by default
        // But why? It should be kept alive as long as it's referenced.
        // And re-referencing an already GC'd RegistryKey instance would cause the "outstanding reference" exception
        // As far as I can see, this might also be the same pattern for .Net Framework and .Net Core, as it was the same from the beginning
        // See: http://referencesource.microsoft.com/#mscorlib/microsoft/win32/registrykey.cs,4ba0e61be4c345b6
        // See: https://github.com/dotnet/corefx/issues/14515
        //
        // So we assume it's safe to manually call ".Dispose()" and let the underlying resources not be closed while it's still referenced
        public void Dispose()
        {
            // Afterwards every method on this instance fails because _regKey is null. The root
            // readers are shared statics, so disposing one affects all their users.
            _regKey?.Dispose();
            _regKey = null;
        }

        public IRegistryReader GetSubKey(string registryPath)
        {
            // Opened read-only. Returns null when the subkey does not exist.
            var regSubKey = _regKey.OpenSubKey(registryPath, writable: false);
            return regSubKey != null ? new RegistryReader(regSubKey) : null;
        }

        public IEnumerable<string> GetValueNames()
        {
            return _regKey.GetValueNames();
        }

        /// <summary>
        /// Yields nothing when the value is missing. String kinds yield one item, MultiString one
        /// per element, and Binary one Base64 string, e.g. bytes 01 02 03 give "AQID". Other kinds
        /// yield ToString, e.g. DWord 10 gives "10". The key is read when the result is enumerated,
        /// not when this is called.
        /// </summary>
        public IEnumerable<string> GetValues(string name)
        {
            if (TryGetRegistryValueKind(name, out var valueKind))
            {
                if(valueKind == RegistryValueKind.String || valueKind == RegistryValueKind.ExpandString)
                {
                    if (_regKey.GetValue(name) is string value)
                    {
                        yield return value;
                    }
                }
                else if(valueKind == RegistryValueKind.MultiString)
                {
                    if (_regKey.GetValue(name) is string[] values)
                    {
                        foreach (var value in values)
                        {
                            yield return value;
                        }
                    }
                }
                else if(valueKind == RegistryValueKind.Binary)
                {
                    if (_regKey.GetValue(name) is byte[] bytes)
                    {
                        yield return Convert.ToBase64String(bytes);
                    }
                }
                else
                {
                    yield return _regKey.GetValue(name).ToString();
                }
            }
        }

        /// <summary>
        /// Any exception from GetValueKind, such as for a missing value, is reported as false.
        /// </summary>
        private bool TryGetRegistryValueKind(string name, out RegistryValueKind valueKind)
        {
            try
            {
                valueKind = _regKey.GetValueKind(name);
                return true;
            }
            catch
            {
                valueKind = RegistryValueKind.Unknown;
                return false;
            }
        }
    }
}
