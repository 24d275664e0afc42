namespace BRIRITOR.AddOn.EllaTor.TalmeTo.Properties
{
    /// <summary>
    /// Addresses of the EllaTor gateway web services (the web references' URL settings). Set them in
    /// the host program's .config (applicationSettings section
    /// "BRIRITOR.AddOn.EllaTor.TalmeTo.Properties.Settings") or at run time through the indexer.
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:1748/ReqClientDataWs.asmx")]
        public string ReqClientDataWsUrl
        {
            get { return ((string)(this["ReqClientDataWsUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:1748/StatutorySubmission.asmx")]
        public string StatutorySubmissionUrl
        {
            get { return ((string)(this["StatutorySubmissionUrl"])); }
        }
    }
}
