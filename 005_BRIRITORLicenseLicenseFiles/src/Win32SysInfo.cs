using System.Collections.Generic;
using System.Management;

namespace BRIRITOR.License.LicenseFiles
{
    /// <summary>
    /// Lists the machine's hardware from WMI, one "Property : Value" line per property of each
    /// Win32_* object (ExportHardwareInfo).
    /// </summary>
    public class Win32SysInfo
    {
        public void GetWin32_ProcessorInfo(ref List<string> lines) { GetInfo("Win32_Processor", lines); }
        public void GetWin32_LogicalDiskInfo(ref List<string> lines) { GetInfo("Win32_LogicalDisk", lines); }
        public void GetWin32_PhysicalMemoryInfo(ref List<string> lines) { GetInfo("Win32_PhysicalMemory", lines); }
        public void GetWin32_NetworkAdapterInfo(ref List<string> lines) { GetInfo("Win32_NetworkAdapter", lines); }
        public void GetWin32_BaseBoardInfo(ref List<string> lines) { GetInfo("Win32_BaseBoard", lines); }
        public void GetWin32_OperatingSystemInfo(ref List<string> lines) { GetInfo("Win32_OperatingSystem", lines); }

        private static void GetInfo(string wmiClass, List<string> lines)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    foreach (PropertyData property in item.Properties)
                    {
                        lines.Add(property.Name + " : " + property.Value);
                    }
                }
            }
        }
    }
}
