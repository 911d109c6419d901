namespace VelmeRaPlayer.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppLng {
            get {
                return ((string)(this["AppLng"]));
            }
            set {
                this["AppLng"] = value;
            }
        }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Settings() {
            this.SettingsLoaded += Settings_SettingsLoaded;
        }
        
        /// <summary>
        /// 設定読込時に言語が未設定の場合は現在のカルチャを使う
        /// </summary>
        private void Settings_SettingsLoaded(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
            if (string.IsNullOrEmpty(AppLng)) {
                AppLng = global::System.Globalization.CultureInfo.CurrentCulture.Name;
            }
        }
    }
}
