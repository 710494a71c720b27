//------------------------------------------------------------------------------
// Settings of Cordova (Properties.Settings). Written by hand: the settings designer
// does not run on Linux. User-scoped, with empty/zero defaults.
//------------------------------------------------------------------------------

namespace Cordova.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SQLAuthentication
        {
            get
            {
                return ((int)(this["SQLAuthentication"]));
            }
            set
            {
                this["SQLAuthentication"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SQLDatabaseServer
        {
            get
            {
                return ((string)(this["SQLDatabaseServer"]));
            }
            set
            {
                this["SQLDatabaseServer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SQLDatabase
        {
            get
            {
                return ((string)(this["SQLDatabase"]));
            }
            set
            {
                this["SQLDatabase"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SQLUsername
        {
            get
            {
                return ((string)(this["SQLUsername"]));
            }
            set
            {
                this["SQLUsername"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SQLPassword
        {
            get
            {
                return ((string)(this["SQLPassword"]));
            }
            set
            {
                this["SQLPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ADOOrgURL
        {
            get
            {
                return ((string)(this["ADOOrgURL"]));
            }
            set
            {
                this["ADOOrgURL"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ADOPersonalAccessToken
        {
            get
            {
                return ((string)(this["ADOPersonalAccessToken"]));
            }
            set
            {
                this["ADOPersonalAccessToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ADOProject
        {
            get
            {
                return ((string)(this["ADOProject"]));
            }
            set
            {
                this["ADOProject"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Workspace
        {
            get
            {
                return ((string)(this["Workspace"]));
            }
            set
            {
                this["Workspace"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WorkingFolder
        {
            get
            {
                return ((string)(this["WorkingFolder"]));
            }
            set
            {
                this["WorkingFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PackagesFolder
        {
            get
            {
                return ((string)(this["PackagesFolder"]));
            }
            set
            {
                this["PackagesFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BuildLogFolder
        {
            get
            {
                return ((string)(this["BuildLogFolder"]));
            }
            set
            {
                this["BuildLogFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConflictsLogFolder
        {
            get
            {
                return ((string)(this["ConflictsLogFolder"]));
            }
            set
            {
                this["ConflictsLogFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TFLocation
        {
            get
            {
                return ((string)(this["TFLocation"]));
            }
            set
            {
                this["TFLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MergeTool
        {
            get
            {
                return ((int)(this["MergeTool"]));
            }
            set
            {
                this["MergeTool"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MergeToolLocation
        {
            get
            {
                return ((string)(this["MergeToolLocation"]));
            }
            set
            {
                this["MergeToolLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicenseKey
        {
            get
            {
                return ((string)(this["LicenseKey"]));
            }
            set
            {
                this["LicenseKey"] = value;
            }
        }
    }
}
