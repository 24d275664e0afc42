/*
 * Copies a native library, kept inside this assembly as a resource, to the Windows system folder
 * and to this assembly's folder. It hashes the resource and each existing file with MD5 and
 * rewrites a copy only when the hashes differ. A missing file reads as empty, and its hash never
 * matches that of a non-empty resource, so it gets written. Every error is swallowed, so a failed
 * write leaves things as they were without telling the caller.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Windows.Forms;
/// <summary>
/// Writes the native library embedded as a resource to the system folder
/// and to the folder of this assembly when the copy there differs.
/// </summary>
internal class NativeLibraryExtractor
{
    /// <summary>
    /// Must match the file name in the DllImport attributes, or the written copies would not be the
    /// ones loaded.
    /// </summary>
    private static String NativeLibraryFileName = "BRIRITOR.License.IxsaBex_nat.dll";
    private static Boolean extracted = false;

    internal static void ExtractNativeLibrary()
    {
        if (!extracted)
        {
            // The flag is set before the try, so a failed extraction is not retried in the same
            // process.
            extracted = true;
            try
            {
                // If no resource has this name, the stream is null. The next line then throws, and
                // the outer catch ends the method with nothing written.
                Stream AssemblyStream = Assembly.GetAssembly(typeof(NativeLibraryExtractor)).GetManifestResourceStream("NRXTR00003XHF");
                AssemblyStream.Position = 0;
                Byte[] byteIn = new Byte[AssemblyStream.Length]; AssemblyStream.Read(byteIn, 0, (Int32)AssemblyStream.Length);
                HashAlgorithm hasher = new MD5CryptoServiceProvider();
                // The Base64 form of the resource's MD5 digest is compared as a string against the
                // digest of each copy on disk.
                String sIn = Convert.ToBase64String(hasher.ComputeHash(byteIn, 0, byteIn.Length));

                // Write to the system folder.
                try
                {
                    Byte[] sendbytes;
                    // Writing to the system folder usually needs elevated rights. Without them the
                    // FileStream throws, the catch below swallows it, and only the local copy is
                    // tried.
                    Byte[] byteDisk = ReadFileBytes(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + NativeLibraryFileName);
                    if (sIn != Convert.ToBase64String(hasher.ComputeHash(byteDisk, 0, byteDisk.Length)))
                    {
                        // FileMode.Create truncates an existing file, so a stale copy of a
                        // different length is fully replaced.
                        FileStream binOut = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\" + NativeLibraryFileName, FileMode.Create, FileAccess.Write);
                        BinaryWriter writer = new BinaryWriter((Stream)binOut); sendbytes = byteIn;
                        writer.Write(sendbytes);
                        writer.Close();
                    }
                }
                catch
                {
                }
                // Write to the local folder.
                try
                {
                    Byte[] sendbytes;
                    // The folder comes from this assembly's Location, which is not always the
                    // process's working folder.
                    Byte[] byteDisk = ReadFileBytes(Path.GetDirectoryName(typeof(NativeLibraryExtractor).Assembly.Location) + "\\" + NativeLibraryFileName);
                    if (sIn != Convert.ToBase64String(hasher.ComputeHash(byteDisk, 0, byteDisk.Length)))
                    {
                        FileStream binOut = new FileStream(Path.GetDirectoryName(typeof(NativeLibraryExtractor).Assembly.Location) + "\\" + NativeLibraryFileName, FileMode.Create, FileAccess.Write);
                        BinaryWriter writer = new BinaryWriter((Stream)binOut); sendbytes = byteIn;
                        writer.Write(sendbytes);
                        writer.Close();
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
    }


    /// <summary>
    /// Returns an empty array when the file does not exist, so callers can always hash the result.
    /// </summary>
    internal static Byte[] ReadFileBytes(String f)
    {
        Byte[] r = new Byte[0];
        if (File.Exists(f))
        {
            // FileShare.Read lets others keep reading the file while it is open here, but it
            // cannot be opened for writing during the read.
            FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.Read);

            Byte[] b = new Byte[fs.Length];
            fs.Read(b, 0, (Int32)b.Length);
            fs.Close();
            r = b;
        }
        return r;
    }
}
