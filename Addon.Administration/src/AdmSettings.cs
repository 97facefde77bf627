namespace Addon.Administration
{
    /// <summary>
    /// The plug-in's settings: which product it configures (ProductName: "Galbemex Administration",
    /// "Galbemex Fakturering" or "Galbemex Förening") and that product's Windows Installer codes in
    /// their packed registry form. They can be set in ValneRa.exe.config.
    /// </summary>
    internal sealed class AdmSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly AdmSettings defaultInstance = (AdmSettings)Synchronized(new AdmSettings());

        public static AdmSettings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Galbemex Administration")]
        public string ProductName
        {
            get { return (string)this["ProductName"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("584A1F0209FE4ED6B33E1C091D4EF4B2")]
        public string UpgradeCode
        {
            get { return (string)this["UpgradeCode"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("362A781A8C97495D8550B41C1C8CC6A2")]
        public string ProductCode
        {
            get { return (string)this["ProductCode"]; }
        }
    }
}
