/*
 * Installs an update package: execute unzips the archive into a folder beside it, runs the
 * entry-point program there hidden, waits for it to exit and deletes the folder. The folder name
 * suffix and the default entry point are Base64 text decoded by StringHelper.
 */
using System.IO;
using System.Diagnostics;

namespace BRIRITOR.AutoUpdateClient.UpdateExecutor
{
    public class UpdatePackageEntity : iUpdatePackageEntity
    {

        private string _EntryPoint;
        public UpdatePackageEntity()
        {
            this.EntryPoint = StringHelper.DecodeBase64Text("BOtrbwcaFh8cXw53F9Wa3kSY9Af"); ;
        }
        public string EntryPoint
        {
            get { return _EntryPoint; }
            set { _EntryPoint = value; }
        }
        public bool execute(string PackagePath)
        {
            string temp = StringHelper.DecodeBase64Text("BOD3F9Sw44DoW"); ;

            //获取当前文件的安装文件夹
            string packagePath = null;

            //创建临时目录，用于解压
            string tempDirPath;

            //对安装档包进行解压
            UpdatePackageMgr mgr = new UpdatePackageMgr();
            FileInfo file = new FileInfo(PackagePath);
            packagePath = file.Directory.FullName;

            tempDirPath = packagePath + temp;
            mgr.UnzipPackage(PackagePath, tempDirPath, "");

            // The entry point is appended to the folder path with no separator added.
            string executorPath = tempDirPath + EntryPoint;
            ProcessStartInfo startInfo = new ProcessStartInfo(executorPath);
            startInfo.WorkingDirectory = tempDirPath;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // With UseShellExecute true the entry point can be any file the shell can open, not
            // only an executable.
            startInfo.UseShellExecute = true;
            Process process = new Process();

            process.StartInfo = startInfo;

            process.Start();
            // The exit code is not checked; reaching the end always returns true.
            process.WaitForExit();


            //删除解压目录
            Directory.Delete(tempDirPath, true);

            return true;
        }
    }
}
