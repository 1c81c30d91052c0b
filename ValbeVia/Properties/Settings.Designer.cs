/*
 * The application's user-scoped settings, as the settings designer generates them from
 * Settings.settings: reader address, log level, timeout in seconds and log folder.
 */
namespace ValbeVia.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string ReaderIP
        {
            get { return ((string)(this["ReaderIP"])); }
            set { this["ReaderIP"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LogLevel
        {
            get { return ((int)(this["LogLevel"])); }
            set { this["LogLevel"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int Timeout
        {
            get { return ((int)(this["Timeout"])); }
            set { this["Timeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logs\\")]
        public string LogDirectory
        {
            get { return ((string)(this["LogDirectory"])); }
            set { this["LogDirectory"] = value; }
        }
    }
}
