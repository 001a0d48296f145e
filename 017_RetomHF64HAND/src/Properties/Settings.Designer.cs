namespace RetomHF64_HAND.Properties {
    
    
    /// <summary>
    /// The user settings of the manual mode: the last screen position of each instrument window (WP_*), read by
    /// the windows' GetRect and written by their SavePos; Reload/Save come from ApplicationSettingsBase.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_GEN1 {
            get {
                return ((global::System.Windows.Rect)(this["WP_GEN1"]));
            }
            set {
                this["WP_GEN1"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_GEN2_AC {
            get {
                return ((global::System.Windows.Rect)(this["WP_GEN2_AC"]));
            }
            set {
                this["WP_GEN2_AC"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_GEN2_DC {
            get {
                return ((global::System.Windows.Rect)(this["WP_GEN2_DC"]));
            }
            set {
                this["WP_GEN2_DC"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_KONTAKT_IN {
            get {
                return ((global::System.Windows.Rect)(this["WP_KONTAKT_IN"]));
            }
            set {
                this["WP_KONTAKT_IN"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_KONTAKT_OUT {
            get {
                return ((global::System.Windows.Rect)(this["WP_KONTAKT_OUT"]));
            }
            set {
                this["WP_KONTAKT_OUT"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_MSEC {
            get {
                return ((global::System.Windows.Rect)(this["WP_MSEC"]));
            }
            set {
                this["WP_MSEC"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_MULT_H_F {
            get {
                return ((global::System.Windows.Rect)(this["WP_MULT_H_F"]));
            }
            set {
                this["WP_MULT_H_F"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_MULT_H_U {
            get {
                return ((global::System.Windows.Rect)(this["WP_MULT_H_U"]));
            }
            set {
                this["WP_MULT_H_U"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,0,0,0")]
        public global::System.Windows.Rect WP_MULT_UNI {
            get {
                return ((global::System.Windows.Rect)(this["WP_MULT_UNI"]));
            }
            set {
                this["WP_MULT_UNI"] = value;
            }
        }
    }
}
