namespace JalroTra.Properties {
    
    // The address setting of the UpdateLookup web service client (vn/com/fast/active), which the
    // client's constructor reads and Settings.Designer.cs lacks. The default points at this
    // machine; app.config may override it.
    internal sealed partial class Settings {
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/index.php")]
        public string JalroTra_vn_com_fast_active_UpdateLookup {
            get {
                return ((string)(this["JalroTra_vn_com_fast_active_UpdateLookup"]));
            }
        }
    }
}
