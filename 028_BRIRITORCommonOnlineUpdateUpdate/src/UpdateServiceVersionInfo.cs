using System;
using System.Collections.Generic;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    [Serializable]
    public class UpdateServiceVersionInfo
    {
        private int _version;

        private string[] _interfaceNames;

        public int Version {
            get { return _version; }
        }

        public string[] InterfaceNames {
            get { return _interfaceNames; }
        }

        public UpdateServiceVersionInfo(Type type, int version) {
            if (!typeof(IUpdateService).IsAssignableFrom(type)) {
                throw new ArgumentException("Parameter 'type' doesn't implements IUpdateService interface", "type");
            }

            Type[] interfaces = type.GetInterfaces();
            var interfaceNames = new List<string>();
            foreach (var iface in interfaces) {
                interfaceNames.Add(iface.FullName);
            }
            _interfaceNames = interfaceNames.ToArray();

            _version = version;
        }
    }
}
