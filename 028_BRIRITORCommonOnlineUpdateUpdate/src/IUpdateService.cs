namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public interface IUpdateService {
        UpdateServiceVersionInfo GetVersionInfo();

        UpdateCatalog GetCatalog(string sno, string productCode, string versionMajor, string versionMinor, string versionBuild, string versionRevision);

        UpdateResource GetResource(string requestJsonText);
    }

    public interface IUpdateService2 : IUpdateService {
        string GetCatalog(string sno, string productCode, string versionMajor, string versionMinor, string versionBuild, string versionRevision, string hotfixNumber);
    }
}
