namespace Renmeza.Torridon.ModuleSelector.Properties {

    /// <summary>
    ///   The selector's user settings, shared by every program that uses it.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        /// <summary>
        ///   Mono writes only the values assigned in this run and leaves every other one empty,
        ///   so each loaded value is assigned again before saving, collections edited in place too.
        /// </summary>
        public override void Save() {
            foreach (global::System.Configuration.SettingsPropertyValue value in PropertyValues) { value.PropertyValue = value.PropertyValue; }
            base.Save();
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("631, 473")]
        public global::System.Drawing.Size ScreenSize {
            get { return ((global::System.Drawing.Size)(this["ScreenSize"])); }
            set { this["ScreenSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FullScreen {
            get { return ((bool)(this["FullScreen"])); }
            set { this["FullScreen"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedMode {
            get { return ((bool)(this["AdvancedMode"])); }
            set { this["AdvancedMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UdpEnabled {
            get { return ((bool)(this["UdpEnabled"])); }
            set { this["UdpEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UdpBroadcastEnabled {
            get { return ((bool)(this["UdpBroadcastEnabled"])); }
            set { this["UdpBroadcastEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public uint UsbTimeout {
            get { return ((uint)(this["UsbTimeout"])); }
            set { this["UsbTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("250")]
        public uint SerialTimeout {
            get { return ((uint)(this["SerialTimeout"])); }
            set { this["SerialTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public uint LanTimeout {
            get { return ((uint)(this["LanTimeout"])); }
            set { this["LanTimeout"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Daily")]
        public string ScanForSoftwareUpdates {
            get { return ((string)(this["ScanForSoftwareUpdates"])); }
            set { this["ScanForSoftwareUpdates"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Daily")]
        public string ScanForDeviceUpdates {
            get { return ((string)(this["ScanForDeviceUpdates"])); }
            set { this["ScanForDeviceUpdates"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>USB=0</string>\r\n  <string>Serial=1</string>\r\n  <string>TCP=2</string>\r\n  <string>ReST=3</string>\r\n  <string>Telnet=4</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ConnectionPreferences {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ConnectionPreferences"])); }
            set { this["ConnectionPreferences"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>NULL</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection SoftAlias {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["SoftAlias"])); }
            set { this["SoftAlias"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>NULL</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection FavouriteModules {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["FavouriteModules"])); }
            set { this["FavouriteModules"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>NULL</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DeviceUpdateSearches {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["DeviceUpdateSearches"])); }
            set { this["DeviceUpdateSearches"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>colFavourite=20=True</string>\r\n  <string>colUpdate=20=True</string>\r\n  <string>colPrimarySerial=91=True</string>\r\n  <string>colEnclosurePosition=50=True</string>\r\n  <string>colType=318=True</string>\r\n  <string>colConnection=84=True</string>\r\n  <string>colIP=78=True</string>\r\n  <string>colPort=75=True</string>\r\n  <string>colAlias=100=True</string>\r\n  <string>colNetBios=56=True</string>\r\n  <string>colPartNumber=75=True</string>\r\n  <string>colFirmware=81=True</string>\r\n  <string>colFpga=60=True</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ListPhysicalDevicesColumnStates {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ListPhysicalDevicesColumnStates"])); }
            set { this["ListPhysicalDevicesColumnStates"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>colDemoType=409</string>\r\n  <string>colDemoPartNumber=51</string>\r\n  <string>colDemoVersionNumber=102</string>\r\n  <string>colDemoDeviceIndex=65</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ListDemoDevicesColumnStates {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ListDemoDevicesColumnStates"])); }
            set { this["ListDemoDevicesColumnStates"] = value; }
        }
    }
}
