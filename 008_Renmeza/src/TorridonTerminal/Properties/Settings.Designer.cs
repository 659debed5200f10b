namespace TorridonTerminal.Properties {

    /// <summary>
    ///   The program's user settings.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsFullScreen {
            get { return ((bool)(this["IsFullScreen"])); }
            set { this["IsFullScreen"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01")]
        public global::System.DateTime LastSoftwareUpdateCheck {
            get { return ((global::System.DateTime)(this["LastSoftwareUpdateCheck"])); }
            set { this["LastSoftwareUpdateCheck"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>USB=0</string>\r\n  <string>Serial=1</string>\r\n  <string>TCP=2</string>\r\n  <string>ReST=3</string>\r\n  <string>Telnet=4</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection TorridonTerminalConnectionPreferenceSettings {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["TorridonTerminalConnectionPreferenceSettings"])); }
            set { this["TorridonTerminalConnectionPreferenceSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SoftwareInitialisation {
            get { return ((bool)(this["SoftwareInitialisation"])); }
            set { this["SoftwareInitialisation"] = value; }
        }
    }
}
