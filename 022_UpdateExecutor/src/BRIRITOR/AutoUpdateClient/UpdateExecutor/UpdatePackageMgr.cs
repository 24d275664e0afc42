/*
 * Applies an update package by handing its path to an UpdatePackageEntity, and separately extracts
 * a zip archive into a folder. Extraction opens the archive with SharpZipLib, optionally sets its
 * password, and copies each file entry into the target folder through a new 2 KB buffer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace BRIRITOR.AutoUpdateClient.UpdateExecutor
{
    public class UpdatePackageMgr
    {       
        /// <summary>
        /// 解压和执行升级包
        /// </summary>
        /// <param name="PackageFilePath">C:\Portal\web\AutoUpdate_V1.1.0.0_V1.1.0.1.zip</param>
        public bool ExecutePakage(string PackageFilePath)
        {
            // All the work is delegated to the entity, and the result of its execute call is
            // returned unchanged.
            iUpdatePackageEntity m_iUpdatePackageEntity = new UpdatePackageEntity();
            return m_iUpdatePackageEntity.execute(PackageFilePath);
        }


        /// <summary>
        /// 升级包解压函数
        /// </summary>
        /// <param name="FullPathFileName">c:\package.zip</param>
        /// <param name="TargetFolder">C:\Portal\UpdatePacke\tmpUpdateFiles\</param>
        /// <param name="password">password</param>
        /// <returns>件压解压成功则返回真,文件不存在或其他错误则返回假</returns>

        public bool UnzipPackage(String FullPathFileName, String TargetFolder, String password)
        {   
            Stream sourceStream;
                       
            if (!Directory.Exists(TargetFolder))
            {
                Directory.CreateDirectory(TargetFolder);
            }
            
            // No exception is caught here, so a missing or unreadable archive throws instead of
            // returning false; reaching the end means every file entry was written.
            using (ZipFile pkg = new ICSharpCode.SharpZipLib.Zip.ZipFile(FullPathFileName))         
            { 
                // An empty string leaves the archive without a password.
                if (password != "") 
                { 
                    pkg.Password = password; 
                }                      
                foreach (ZipEntry entry in pkg)
                {
                    if (entry.IsFile)
                    {
                        sourceStream = pkg.GetInputStream(entry);
                        
                        // Only the entry's file name is kept, so folders inside the archive are
                        // flattened and entries with the same name overwrite one another;
                        // TargetFolder must end with a separator.
                        String fileName = TargetFolder + Path.GetFileName(entry.Name);

                        using (FileStream streamWriter = new FileStream(fileName, FileMode.Create))
                        {
                            StreamUtils.Copy(sourceStream, streamWriter, GetTempBuffer());
                        }
                        //保证资源释放
                        sourceStream.Close();
                    }
                
                }  
            }


            return true;
        }

        //用于提取压缩包中的文件，Buffer大小为2k
        private byte[] GetTempBuffer()
        {
            byte[] ret = null;
            int size = 2048;

            if (ret == null)
            {
                ret = new byte[size];
            }
            return ret;
        }

    }
}
