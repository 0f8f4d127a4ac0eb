using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;

namespace evvoNo.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public Settings()
        {
            this.SettingsSaving += this.SettingsSavingEventHandler;
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/evvono/update/")]
        public string UpdateServerPath
        {
            get { return ((string)(this["UpdateServerPath"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("sa")]
        public string FallbackUserID
        {
            get { return ((string)(this["FallbackUserID"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FallbackPassword
        {
            get { return ((string)(this["FallbackPassword"])); }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point MainFormPosition
        {
            get { return ((global::System.Drawing.Point)(this["MainFormPosition"])); }
            set { this["MainFormPosition"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size MainFormSize
        {
            get { return ((global::System.Drawing.Size)(this["MainFormSize"])); }
            set { this["MainFormSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection SQLServersList
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["SQLServersList"])); }
            set { this["SQLServersList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection BackupFileNames
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["BackupFileNames"])); }
            set { this["BackupFileNames"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection ScriptFileNames
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ScriptFileNames"])); }
            set { this["ScriptFileNames"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConnectedSQLServer
        {
            get { return ((string)(this["LastConnectedSQLServer"])); }
            set { this["LastConnectedSQLServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConnectedDatabase
        {
            get { return ((string)(this["LastConnectedDatabase"])); }
            set { this["LastConnectedDatabase"] = value; }
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
            // Lists changed in place are assigned again: Mono does not write a setting that still holds its default value until it is assigned.
            this.BackupFileNames = this.BackupFileNames;
            this.ScriptFileNames = this.ScriptFileNames;
        }
    }
}
