using System;
using System.Runtime.InteropServices;

namespace WELTERIA.Client.VFP
{
    public partial class VfpAppMessageHandler
    {
        /// <summary>
        /// Loads the COM server DLL, hands its export <paramref name="procName"/> to the action as a
        /// delegate of type T, and frees the DLL again.
        /// </summary>
        private static void RunComServerAction<T>(string comServerFilepath, string procName, Action<T, string> action) where T : Delegate
        {
            IntPtr hModule = LoadLibrary(comServerFilepath);
            if (hModule == IntPtr.Zero)
            {
                throw new DllNotFoundException("Cannot load COM server: " + comServerFilepath);
            }
            try
            {
                IntPtr procAddress = GetProcAddress(hModule, procName);
                if (procAddress == IntPtr.Zero)
                {
                    throw new EntryPointNotFoundException($"'{procName}' not found in {comServerFilepath}");
                }
                action(Marshal.GetDelegateForFunctionPointer<T>(procAddress), procName);
            }
            finally
            {
                FreeLibrary(hModule);
            }
        }
    }
}
