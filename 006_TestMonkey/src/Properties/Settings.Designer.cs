namespace TestMonkey.Properties {

    /// <summary>
    ///   The program's user settings.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ModuleNames {
            get { return ((string)(this["ModuleNames"])); }
            set { this["ModuleNames"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01")]
        public global::System.DateTime LastSoftwareUpdateCheck {
            get { return ((global::System.DateTime)(this["LastSoftwareUpdateCheck"])); }
            set { this["LastSoftwareUpdateCheck"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>USB=0</string>\r\n  <string>Serial=1</string>\r\n  <string>TCP=2</string>\r\n  <string>ReST=3</string>\r\n  <string>Telnet=4</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection TestMonkeyConnectionPreferences {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["TestMonkeyConnectionPreferences"])); }
            set { this["TestMonkeyConnectionPreferences"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowBreakerLoadMessage {
            get { return ((bool)(this["ShowBreakerLoadMessage"])); }
            set { this["ShowBreakerLoadMessage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateAvailable {
            get { return ((bool)(this["UpdateAvailable"])); }
            set { this["UpdateAvailable"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01")]
        public global::System.DateTime VersionChecked {
            get { return ((global::System.DateTime)(this["VersionChecked"])); }
            set { this["VersionChecked"] = value; }
        }
    }
}
