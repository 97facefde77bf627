namespace TeldaLin.Assist.Client.Properties
{
    /// <summary>
    /// The program's settings; App.config (ValneRa.exe.config) gives their values, the defaults
    /// below apply when it lacks one.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// File name of the banner image beside the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Galbemex_Banner.png")]
        public string BrandBanner
        {
            get { return ((string)(this["BrandBanner"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Galbemex ValneRa")]
        public string BrandApplication
        {
            get { return ((string)(this["BrandApplication"])); }
        }

        /// <summary>
        /// When true the submit page follows the summary.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PublicReporting
        {
            get { return ((bool)(this["PublicReporting"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("sv-SE")]
        public global::System.Globalization.CultureInfo DefaultCulture
        {
            get { return ((global::System.Globalization.CultureInfo)(this["DefaultCulture"])); }
        }

        /// <summary>
        /// Where the submit page posts the status report.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8085/report")]
        public string ReportUrl
        {
            get { return ((string)(this["ReportUrl"])); }
        }
    }
}
