namespace BRIRITOR.AutoUpdateClient.UpdateExecutor
{
    public interface iUpdatePackageEntity
    {
        /// <summary>
        /// 执行安装操作
        /// </summary>
        /// <param name="PackagePath"></param>
        /// <returns></returns>
        bool execute(string PackagePath);
    }
}
