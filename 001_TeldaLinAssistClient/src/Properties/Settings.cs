namespace TeldaLin.Assist.Client.Properties
{
    // SHELL: to be replaced by the real settings (Settings.settings/App.config).
    internal sealed class Settings { public static Settings Default { get; } = new Settings(); public string BrandBanner { get; set; } public string BrandApplication { get; set; } public bool PublicReporting { get; set; } public System.Globalization.CultureInfo DefaultCulture { get; set; } public string ReportUrl { get; set; } }
}
