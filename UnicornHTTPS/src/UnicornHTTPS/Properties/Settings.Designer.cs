namespace UnicornHTTPS.Properties
{
    /// <summary>
    /// The app's user settings, read and written through ParamAccessor.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DNSSetting
        {
            get { return ((int)(this["DNSSetting"])); }
            set { this["DNSSetting"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CloseTray
        {
            get { return ((bool)(this["CloseTray"])); }
            set { this["CloseTray"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string NotifyUpdate
        {
            get { return ((string)(this["NotifyUpdate"])); }
            set { this["NotifyUpdate"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoStartMinimize
        {
            get { return ((bool)(this["AutoStartMinimize"])); }
            set { this["AutoStartMinimize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RunStatus
        {
            get { return ((bool)(this["RunStatus"])); }
            set { this["RunStatus"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection FilteringList
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["FilteringList"])); }
            set { this["FilteringList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection UserDnsIPv4List
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["UserDnsIPv4List"])); }
            set { this["UserDnsIPv4List"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection UserDnsIPv6List
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["UserDnsIPv6List"])); }
            set { this["UserDnsIPv6List"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OnceLogFlag
        {
            get { return ((bool)(this["OnceLogFlag"])); }
            set { this["OnceLogFlag"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection EventNotifyIdList
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["EventNotifyIdList"])); }
            set { this["EventNotifyIdList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BypassType
        {
            get { return ((int)(this["BypassType"])); }
            set { this["BypassType"] = value; }
        }
    }
}
