using System.Configuration;

namespace RSBinTool.Properties
{
    /// <summary>
    /// The user's settings, kept between runs: the display language and the plugin files not to
    /// load, joined with '|'.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Mono writes a setting that still holds its default value as an empty one, so each is
        /// assigned before the save.
        /// </summary>
        public override void Save()
        {
            Language = Language;
            DoNotLoadPlugins = DoNotLoadPlugins;
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("English")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DoNotLoadPlugins
        {
            get { return (string)this["DoNotLoadPlugins"]; }
            set { this["DoNotLoadPlugins"] = value; }
        }
    }
}
