/*
 * Reads the raw SMBIOS table from Windows firmware and decodes the first baseboard structure and
 * the first processor structure into hashtables of named values. The constructor fetches the table
 * once, keeps its four version bytes and stores the structure data in _tableData. Each public
 * getter asks GetInfoChunkReader to walk the structures to the first one of a given type. That
 * method builds the structure's string set with ExtractStringTable and returns an InfoReader over
 * the formatted fields, whose ReadString turns one-byte indexes into those strings.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace BRIRITOR.Common.LicenseUtils
{
    public class SystemManagementBios
    {
        /// <summary>
        /// The first call passes a null buffer and size 0 and gets back the required size; the
        /// second call fills the buffer and returns the number of bytes written.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi)]
        static extern uint GetSystemFirmwareTable(SystemFirmwareProviderSignature firmwareProviderSignature, uint firmwareTableID, byte[] firmwareTableBuffer, uint bufferSize);

        /// <summary>
        /// BinaryReader over one structure's formatted fields that resolves string fields through
        /// that structure's own string set.
        /// </summary>
        private class InfoReader : BinaryReader
        {
            string[] _strTable;

            public InfoReader(Stream input, string[] strTable)
                : base(input)
            {
                _strTable = strTable;
            }

            /// <summary>
            /// Hides BinaryReader.ReadString rather than overriding it, so it applies only when
            /// called through an InfoReader reference. The byte is a one-based index: with table
            /// ["AB","C"], byte 2 gives "C", while 0 or 3 gives null.
            /// </summary>
            public string ReadString()
            {
                byte index = ReadByte();
                if (index <= 0 || index > _strTable.Length)
                    return null; // 0 for string index = skip
                else
                    return _strTable[index - 1];
            }
        }

        private enum SMBIOSInfoType : byte
        {
            BIOS = 0,
            System = 1,
            Baseboard = 2,
            SystemEnclosure = 3,
            Processor = 4,
            Cache = 7,
            SystemSlot = 9,
            PhysicalMemoryArray = 16,
            MemoryDevice = 17,
            MemoryArrayMappedAddress = 19,
            SystemBoot = 32,
        }

        private enum SystemFirmwareProviderSignature : uint
        {
            ACPI = 0x41435049,
            FIRM = 0x4649524D,
            RSMB = 0x52534D42,
        }

        private byte[] _tableData;
        private byte _used20CallingMethod;
        private byte _versionMajor;
        private byte _versionMinor;
        private byte _dmiRevision;

        #region "Основные свойства"

        public byte Used20CallingMethod
        {
            get { return _used20CallingMethod; }
        }

        public byte VersionMajor
        {
            get { return _versionMajor; }
        }

        public byte VersionMinor
        {
            get { return _versionMinor; }
        }

        public byte DmiRevision
        {
            get { return _dmiRevision; }
        }

        #endregion

        public SystemManagementBios()
        {
            SystemFirmwareProviderSignature signature = SystemFirmwareProviderSignature.RSMB;
            // get firmware table RSMB
            uint tableRsmbSize = GetSystemFirmwareTable(
                signature, 0x00, null, 0);
            // The data is preceded by an 8-byte header of four version bytes and a four-byte
            // length, so anything shorter cannot be parsed.
            if (tableRsmbSize < 8)
                throw new Exception("System Firmware Table is empty.");

            byte[] tableRsmb = new byte[tableRsmbSize];
            if (GetSystemFirmwareTable(
                signature, 0x00, tableRsmb, (uint)tableRsmb.Length) != tableRsmbSize)
                throw new Exception("Failed to read System Firmware Table.");

            using (MemoryStream stream = new MemoryStream(tableRsmb, false))
            {
                byte[] buffer = new byte[4];

                _used20CallingMethod = (byte)stream.ReadByte();
                _versionMajor = (byte)stream.ReadByte();
                _versionMinor = (byte)stream.ReadByte();
                _dmiRevision = (byte)stream.ReadByte();
                // BitConverter decodes in the machine's byte order, which is little-endian on
                // Windows.
                stream.Read(buffer, 0, 4);
                int firmwareTableLength = BitConverter.ToInt32(buffer, 0);

                _tableData = new byte[firmwareTableLength];
                stream.Read(_tableData, 0, firmwareTableLength);
            }
        }

        /// <summary>
        /// Считывает из SMBIOS информацию о Baseboard. 
        /// </summary>
        public Hashtable GetBaseboardInfo()
        {
            Hashtable result = new Hashtable();
            // Baseboard structures hold four string indexes right after the four-byte header, and
            // they are read here in that order.
            using (InfoReader reader = GetInfoChunkReader(SMBIOSInfoType.Baseboard))
            {
                result["Manufacturer"] = reader.ReadString();
                result["Product"] = reader.ReadString();
                result["Version"] = reader.ReadString();
                result["SerialNumber"] = reader.ReadString();

                return result;
            }
        }

        /// <summary>
        /// Считывает из SMBIOS информацию об установленных процессорах
        /// </summary>
        public Hashtable GetProcessorInfo()
        {
            Hashtable result = new Hashtable();
            // Only the first processor structure found is decoded. Each read advances the stream,
            // so the order of these lines must match the structure layout. A structure shorter
            // than these fields makes BinaryReader throw EndOfStreamException.
            using (InfoReader reader = GetInfoChunkReader(SMBIOSInfoType.Processor))
            {
                result["SocketDesignation"] = reader.ReadString();
                // Single-byte codes are shown as two hex digits, so 3 becomes 0x03.
                result["Type"] = String.Format("0x{0:X2}", reader.ReadByte());
                result["Family"] = String.Format("0x{0:X2}", reader.ReadByte());
                result["Manufacturer"] = reader.ReadString();
                result["ID"] = String.Format("0x{0:X16}", reader.ReadUInt64());
                result["Version"] = reader.ReadString();
                result["Voltage"] = reader.ReadByte();
                result["ExternalClock"] = String.Format("{0} MHz", reader.ReadUInt16());
                result["MaximumSpeed"] = String.Format("{0} MHz", reader.ReadUInt16());
                result["CurrentSpeed"] = String.Format("{0} MHz", reader.ReadUInt16());
                result["Status"] = String.Format("0x{0:X2}", reader.ReadByte());
                result["Upgrade"] = String.Format("0x{0:X2}", reader.ReadByte());
                result["L1CacheHandle"] = String.Format("0x{0:X4}", reader.ReadUInt16());
                result["L2CacheHandle"] = String.Format("0x{0:X4}", reader.ReadUInt16());
                result["L3CacheHandle"] = String.Format("0x{0:X4}", reader.ReadUInt16());
                result["SerialNumber"] = reader.ReadString();
                result["AssetTag"] = reader.ReadString();
                result["PartNumber"] = reader.ReadString();

                return result;
            }
        }

        /// <summary>
        /// Each structure is a type byte, a length byte covering the four-byte header plus the
        /// formatted fields, a two-byte handle, and then a string set ending in two zero bytes. The
        /// caller must dispose the returned reader, or gets null when no structure of that type
        /// exists.
        /// </summary>
        private InfoReader GetInfoChunkReader(SMBIOSInfoType requiredInfoType)
        {
            // The loop's += 2 steps over the double zero that ends the previous string set and
            // lands on the next type byte.
            for (int index = 0; index < _tableData.Length; index += 2)
            {
                byte infoType = _tableData[index];
                byte chunkLength = _tableData[index + 1];
                ushort handle = BitConverter.ToUInt16(_tableData, index + 2);
                if (infoType == (byte)requiredInfoType)
                {
                    MemoryStream chunkStream = null;
                    try
                    {
                        string[] strTable = ExtractStringTable(_tableData, index + chunkLength);
                        // The stream skips the four-byte header, so the first read returns the
                        // first field after the handle.
                        chunkStream = new MemoryStream(_tableData, index + 4, chunkLength - 4);
                        return new InfoReader(chunkStream, strTable);
                    }
                    catch
                    {
                        // Disposes the stream only when no reader took it over, then rethrows the
                        // original exception.
                        if (chunkStream != null) chunkStream.Dispose();
                        throw;
                    }
                }

                // Moves from the type byte to the start of the string set, so a structure at 0
                // with length 8 puts index at 8.
                index += chunkLength;

                // Stops on the first of two consecutive zero bytes. With "AB\0\0" starting at 8,
                // it stops at 10, and the loop step puts the next structure at 12.
                while (index < _tableData.Length - 1 && (_tableData[index] != 0 || _tableData[index + 1] != 0))
                {
                    index++;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects null-terminated ASCII strings from index until an empty string ends the set.
        /// For the bytes "AB\0C\0\0" it returns ["AB","C"]. For a set with no strings, the leading
        /// zero yields a single empty string.
        /// </summary>
        private static string[] ExtractStringTable(byte[] buffer, int index)
        {
            List<string> result = new List<string>();
            do
            {
                int start = index;
                int length = 0;
                while (buffer[index++] != 0) length++;

                result.Add(Encoding.ASCII.GetString(buffer, start, length));

            } while (index < buffer.Length && buffer[index] != 0);

            return result.ToArray();
        }
    }
}
