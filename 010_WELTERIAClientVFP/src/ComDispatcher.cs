/*
 * Wraps a COM object that implements IDispatch so its methods can be listed and called by name.
 * The constructor reads the object's type information once, through IDispatch, into a
 * case-insensitive table that maps each name to its MethodInfo. TryInvokeMethod checks that table
 * before calling. InvokeMethod skips the table and calls through late-bound reflection. Dispose
 * may release the COM object and always drops the reference, so no call should follow it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WELTERIA.Client.VFP
{
    public class ComDispatcher : IDisposable
    {
        #region Fields
        /// <summary>
        /// Set to null by Dispose, so a call made after disposal fails on the null reference.
        /// </summary>
        private object _comObj;
        /// <summary>
        /// Dispose calls Marshal.ReleaseComObject only when this is true. The ProgID constructor
        /// passes true because it created the object itself.
        /// </summary>
        private readonly bool _autoDispose;
        /// <summary>
        /// Keys are case-insensitive. ToDictionary throws on a duplicate key, so two methods whose
        /// names differ only in case make the constructor throw.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _methodInfoLut;
        #endregion

        #region Public Properties
        public IEnumerable<MethodInfo> MethodInfos => _methodInfoLut.Values;
        #endregion

        #region ctor
        /// <summary>
        /// The ProgID is resolved and the object created at construction time, so a ProgID that
        /// cannot be resolved fails here rather than at the first call.
        /// </summary>
        public ComDispatcher(string progId) : this(Activator.CreateInstance(Type.GetTypeFromProgID(progId)), true) { }

        public ComDispatcher(object comObj, bool autoDispose)
        {
            if (comObj == null)
                throw new ArgumentNullException(nameof(comObj));
            // The pattern match both rejects non-dispatch objects and yields the typed interface
            // that EnumerateComMethods needs.
            if (!(comObj is IDispatch dispatch))
                throw new ArgumentException("Object does not implement COM IDispath interface.", nameof(comObj));
            _comObj = comObj;
            _autoDispose = autoDispose;
            // EnumerateComMethods is a lazy iterator. ToDictionary runs it to the end here, so its
            // HRESULT errors surface from the constructor.
            _methodInfoLut = EnumerateComMethods(dispatch)
                .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            if (_autoDispose && _comObj != null)
            {
                Marshal.ReleaseComObject(_comObj);
            }
            _comObj = null;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The name is bound at call time with BindingFlags.InvokeMethod, and arguments are passed
        /// by position. An unknown name raises the binder's exception instead of returning false.
        /// </summary>
        public object InvokeMethod(string methodName, params object[] parameters)
        {
            return _comObj
                .GetType()
                .InvokeMember(methodName, BindingFlags.InvokeMethod, null, _comObj, parameters);
        }

        /// <summary>
        /// Returns false without calling when the name is not in the table, which lets callers
        /// probe for optional methods. The lookup ignores case.
        /// </summary>
        public bool TryInvokeMethod(string methodName, out object returnValue, params object[] parameters)
        {
            if (_methodInfoLut.ContainsKey(methodName))
            {
                returnValue = InvokeMethod(methodName, parameters);
                return true;
            }

            returnValue = null;
            return false;
        }
        #endregion

        #region Private Methods
        private static IEnumerable<MethodInfo> EnumerateComMethods(IDispatch dispatch)
        {
            // GetTypeInfoCount is declared PreserveSig, so its HRESULT comes back as a value and
            // is turned into an exception here when it is non-zero.
            var hResult = dispatch.GetTypeInfoCount(out var typeInfoCount);
            if (hResult != 0)
                Marshal.ThrowExceptionForHR(hResult);
            // Type information is requested in the current culture's locale.
            var lcid = CultureInfo.CurrentCulture.LCID;
            for (var i = 0; i < typeInfoCount; i++)
            {
                // GetTypeInfo is not PreserveSig, so a failing HRESULT throws. The custom
                // marshaler turns the returned ITypeInfo into a managed Type, whose GetMethods
                // lists the dispatch members.
                dispatch.GetTypeInfo(0, lcid, out var type);
                if (type != null)
                {
                    foreach (var method in type.GetMethods())
                    {
                        yield return method;
                    }
                }
            }
        }
        #endregion

        #region IDispatch
        /// <summary>
        /// With InterfaceIsIUnknown, members bind by position after the IUnknown slots, so their
        /// declared order must follow the IDispatch vtable.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch
        {
            [PreserveSig]
            int GetTypeInfoCount(out int typeInfoCount);

            void GetTypeInfo(int typeInfoIndex, int lcid, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.TypeToTypeInfoMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")] out Type typeInfo);

            [PreserveSig]
            int GetDispId(
                ref Guid riid,
                ref string name,
                int nameCount,
                int lcid,
                out int dispId);
        }
        #endregion
    }
}
